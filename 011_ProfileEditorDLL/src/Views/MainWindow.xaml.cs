using System.Windows;
using ProfileEditorDLL.ViewModels;

namespace ProfileEditorDLL.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow() {
            InitializeComponent();
        }

        /// <summary>
        /// Throws unless DataContext is a MainViewModel with a plug-in selected.
        /// </summary>
        private void PluginButton_Click(object sender, RoutedEventArgs e) {
            ((MainViewModel)DataContext).SelectedPlugin.ShowControl();
        }
    }
}
