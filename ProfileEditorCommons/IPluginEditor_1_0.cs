using System;
using System.Xml;

namespace ProfileEditorCommons
{
    /// <summary>
    /// The contract between the profile editor and a policy plug-in: the editor hands the profile
    /// XML in and out, shows the plug-in's views and asks it to validate.
    /// </summary>
    public interface IPluginEditor_1_0
    {
        SolutionFramework Solution { get; }

        bool IsProfileChanged { get; }

        void ClearProfile();

        Uri GetHelp();

        string GetInfo();

        XmlDocument GetProfile();

        void SetProfile(XmlDocument profile);

        /// <exception cref="InvalidProfileException">The profile is not valid.</exception>
        void ValidateProfile();

        PluginView GetProfileEditor();

        PluginView GetSummaryViewer();
    }
}
