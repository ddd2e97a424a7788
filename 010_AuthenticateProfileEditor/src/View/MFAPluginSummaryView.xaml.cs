using ProfileEditorCommons;

namespace AuthenticateProfileEditor.View
{
    /// <summary>
    /// The summary tab: version, signing certificate and each enabled action's settings
    /// (DataContext: MFAPluginSummaryViewModel, re-read on Refresh).
    /// </summary>
    public partial class MFAPluginSummaryView : PluginView
    {
        public MFAPluginSummaryView()
        {
            InitializeComponent();
        }
    }
}
