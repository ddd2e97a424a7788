/*
 * Fixed command-line switch strings, each exposed as a read-only static property that returns the
 * same literal on every call.
 */
namespace IA_Recovery
{
    public static class CheckFlags
    {
        public static string PreCheck { get { return "/p"; } }

        public static string Silent { get { return "/s"; } }

        public static string Wmi { get { return "/w"; } }

        /// <summary>
        /// Sccm is the only switch here with more than one letter after the slash.
        /// </summary>
        public static string Sccm { get { return "/sccm"; } }

        public static string Factors { get { return "/f"; } }

        public static string Config { get { return "/c"; } }

        public static string Verbose { get { return "/v"; } }

        public static string Output { get { return "/o"; } }

        public static string Help { get { return "/?"; } }
    }
}
