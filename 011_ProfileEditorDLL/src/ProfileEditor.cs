using System.Windows;
using ProfileEditorDLL.ViewModels;
using ProfileEditorDLL.Views;

namespace ProfileEditorDLL
{
    /// <summary>
    /// Starts the editor: the WPF application and its main window over MainViewModel. Call it on an STA thread.
    /// </summary>
    public class ProfileEditor : IProfileEditor
    {
        public void ApplicationRun()
        {
            // MainViewModel reaches the UI thread through Application.Current, so the application comes first.
            var application = new Application();
            application.Run(new MainWindow { DataContext = new MainViewModel() });
        }
    }
}
