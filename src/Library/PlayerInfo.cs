using System;
using System.Collections.Generic;
using System.Text;

namespace Library
{
    /// <summary>
    /// A friend as the friend lists know it: social-network id, name and game reference id (empty
    /// while the friend is not yet matched to a player of the game).
    /// </summary>
    public class PlayerInfo
    {
        // The saved list is stored as a string value inside the save file's JSON, whose printer
        // writes string values as they are, so these delimiters hold no double quote.
        private const string ENTRY_DELIMITER = "[*]";
        private const string KEY_DELIMITER = "[:]";
        private const string FIELD_DELIMITER = "[,]";

        public string refId;

        public string FbId { get; private set; }

        public string Name { get; private set; }

        public string RefId => refId;

        public PlayerInfo(string fbId, string name, string refId)
        {
            FbId = fbId;
            Name = name;
            this.refId = refId;
        }

        /// <summary>
        /// One entry per map key, in the map's order: key[:]fbId[,]name[,]refId, with [*] between
        /// entries. DeserializePlayerInfoString reverses it, and an empty map gives "".
        /// </summary>
        public static string SerializePlayerInfoList(Dictionary<string, PlayerInfo> playerInfoMap)
        {
            StringBuilder result = new StringBuilder();
            foreach (KeyValuePair<string, PlayerInfo> entry in playerInfoMap)
            {
                if (result.Length > 0)
                {
                    result.Append(ENTRY_DELIMITER);
                }
                result.Append(entry.Key);
                result.Append(KEY_DELIMITER);
                result.Append(entry.Value.FbId);
                result.Append(FIELD_DELIMITER);
                result.Append(entry.Value.Name);
                result.Append(FIELD_DELIMITER);
                result.Append(entry.Value.refId);
            }

            return result.ToString();
        }

        /// <summary>
        /// Rebuilds the map written by SerializePlayerInfoList; an empty string gives an empty map.
        /// </summary>
        public static Dictionary<string, PlayerInfo> DeserializePlayerInfoString(string data)
        {
            Dictionary<string, PlayerInfo> result = new Dictionary<string, PlayerInfo>();
            if (string.IsNullOrEmpty(data))
            {
                return result;
            }

            string[] entries = data.Split(new string[] {ENTRY_DELIMITER}, StringSplitOptions.None);
            foreach (string entry in entries)
            {
                int keyEnd = entry.IndexOf(KEY_DELIMITER, StringComparison.Ordinal);
                string key = entry.Substring(0, keyEnd);
                string[] fields = entry.Substring(keyEnd + KEY_DELIMITER.Length)
                    .Split(new string[] {FIELD_DELIMITER}, StringSplitOptions.None);
                result[key] = new PlayerInfo(fields[0], fields[1], fields[2]);
            }

            return result;
        }
    }
}
