using System.Windows.Controls;
using ProfileEditorDLL.Models;

namespace ProfileEditorDLL.Views
{
    public partial class RecentFileControlView : UserControl
    {
        // The list is shown through the DataContext, a RecentFilesContorlViewModel over the same recentFiles.
        public RecentFileControlView(RecentFiles recentFiles) {
            InitializeComponent();
        }
    }
}
