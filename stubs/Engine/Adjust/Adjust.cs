// Stand-in for the Adjust attribution SDK (com.adjust.sdk). No attribution service is reached from
// here, so no Adjust device id is ever assigned: getAdid answers an empty id, which the game keeps
// as "not known yet" and asks for again on the next load.
namespace com.adjust.sdk
{
    public static class Adjust
    {
        public static string getAdid() => "";
    }
}
