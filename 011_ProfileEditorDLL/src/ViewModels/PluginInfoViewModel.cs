/*
 * Carries the info text and window title that PluginInfoView binds to, fixed at construction.
 */
namespace ProfileEditorDLL.ViewModels
{
    public class PluginInfoViewModel : ViewModelBase
    {
        public string FileContent { get; private set; }
        public string Title { get; private set; }
        public PluginInfoViewModel(string info, string title) {
            FileContent = info;
            Title = title;
        }
    }
}
