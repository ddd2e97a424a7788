using System;

namespace ProfileEditorCommons
{
    /// <summary>
    /// The profile can't be read, validated or saved; the message says why.
    /// </summary>
    public class InvalidProfileException : Exception
    {
        public InvalidProfileException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The plug-in failed at something other than the profile itself, such as its help files.
    /// </summary>
    public class PluginGeneralException : Exception
    {
        public PluginGeneralException(string message) : base(message)
        {
        }
    }
}
