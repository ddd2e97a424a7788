using System.Windows.Controls;

namespace ProfileEditorDLL.Views
{
    public partial class PluginEditorView : UserControl
    {
        public PluginEditorView() {
            // Loads the XAML. Elements named there stay null until it runs.
            InitializeComponent();
        }
    }
}
