using System.Text;

namespace Library
{
    public static class Base62
    {
        private const string DIGITS = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// Writes a non-negative number in base 62, most significant digit first, with no padding:
        /// 0 gives "0", 61 gives "Z" and 62 gives "10".
        /// </summary>
        public static string ToBase62(int value)
        {
            if (value == 0)
            {
                return DIGITS[0].ToString();
            }

            StringBuilder result = new StringBuilder();
            while (value > 0)
            {
                result.Insert(0, DIGITS[value % 62]);
                value /= 62;
            }

            return result.ToString();
        }
    }
}
