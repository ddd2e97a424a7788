namespace GALDEZO.MFA.Adapter
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// The adapter's one way to the MFA engine service and its protected display: the engine's
    /// client library MfaEngine.dll (under Mono, the stand-in in stubs/MfaEngine). A request is a
    /// verb and its arguments; the engine answers with its result code and a reply of lines of
    /// tab-separated fields, the first field naming the line.
    /// </summary>
    internal static class Engine
    {
        [DllImport("MfaEngine.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern int MfaEngineCall(string request, StringBuilder reply, int replySize);

        internal static int Call(out string[][] reply, params object[] request)
        {
            StringBuilder buffer = new StringBuilder(65536);
            int hr = MfaEngineCall(string.Join("\t", request), buffer, buffer.Capacity);
            reply = buffer.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(line => line.Split('\t')).ToArray();
            return hr;
        }

        /// <summary>
        /// The window under which the engine shows its own prompts; zero for none.
        /// </summary>
        internal static long Window(UiContext uiContext)
        {
            return uiContext == null ? 0 : uiContext.hwnd.ToInt64();
        }

        internal static string[][] Lines(string[][] reply, string name)
        {
            return reply.Where(line => line[0] == name).ToArray();
        }

        /// <summary>
        /// Field index of the first line with that name; null when there is none.
        /// </summary>
        internal static string Field(string[][] reply, string name, int index)
        {
            string[] line = reply.FirstOrDefault(l => l[0] == name);
            return line == null ? null : line[index];
        }

        /// <summary>
        /// A "factor" line: declaration and definition names, supported and enrolled (1 or 0), then
        /// the actions whose factor sets name the factor.
        /// </summary>
        internal static FactorData Factor(string[] line)
        {
            return new FactorData
            {
                factorDeclarationName = line[1],
                factorDefinitionName = line[2],
                isSupported = line[3] == "1",
                isEnrolled = line[4] == "1",
                actionName = line.Skip(5).ToArray()
            };
        }

        /// <summary>
        /// "property" lines: a key and its value.
        /// </summary>
        internal static FactorEnrollmentProperty[] Properties(string[][] reply)
        {
            return Lines(reply, "property").Select(l => new FactorEnrollmentProperty { key = l[1], value = l[2] }).ToArray();
        }
    }
}
