using ProfileEditorCommons;

namespace AuthenticateProfileEditor.View
{
    /// <summary>
    /// The policy editor tab: actions on/off and their settings, factor settings, version,
    /// signing certificate and telemetry (DataContext: MFAPluginEditorViewModel).
    /// </summary>
    public partial class MFAPluginEditorView : PluginView
    {
        public MFAPluginEditorView()
        {
            InitializeComponent();
        }
    }
}
