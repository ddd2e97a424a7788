using System.Windows;
using ProfileEditorDLL.Views.Behaviors;

namespace ProfileEditorDLL.Views
{
    public partial class PluginInfoView : Window
    {
        public PluginInfoView() {
            InitializeComponent();
            // The plug-in's information is RTF. Bound here rather than in XAML, so the markup needs no types of this assembly.
            content.SetBinding(RTFDocumentBehavior.RTFDocumentProperty, "FileContent");
        }
    }
}
