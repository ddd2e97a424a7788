using System.Windows;
using ProfileEditorDLL.Views.Behaviors;

namespace ProfileEditorDLL.Views
{
    public partial class PluginHelpView : Window
    {
        public PluginHelpView() {
            InitializeComponent();
            // Bound here rather than in XAML, so the markup needs no types of this assembly.
            browser.SetBinding(CurrentUriBehavior.CurrentUriProperty, "CurrentUri");
        }
    }
}
