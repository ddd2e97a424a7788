/*
 * Holds an error message for binding, raising its change once in the constructor; the given path
 * is kept privately.
 */
namespace ProfileEditorDLL.ViewModels
{
    public class PluginErrorViewModel : ViewModelBase
    {
        private string solutionPath;
        public string ErrorMessage { get; private set; }

        public PluginErrorViewModel(string message, string path) {
            ErrorMessage = message;
            solutionPath = path;
            OnPropertyChanged("ErrorMessage");
        }
    }
}
