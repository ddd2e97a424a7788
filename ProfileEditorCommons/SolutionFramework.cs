using System;

namespace ProfileEditorCommons
{
    /// <summary>
    /// Names the solution a plug-in edits: profiles carry its GUID, the editor shows its title.
    /// </summary>
    public class SolutionFramework
    {
        public Guid PluginGuid { get; set; }

        public string Title { get; set; }
    }
}
