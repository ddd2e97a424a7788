/*
 * Exposes the shared recent files list to the list view and turns an open request into the
 * OnOpenProfile event, which PluginButtonViewModel wires to OpenProfile.
 */
using BraneVio.Commands;
using ProfileEditorDLL.Models;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace ProfileEditorDLL.ViewModels
{
    public class RecentFilesContorlViewModel : ViewModelBase
    {
        private RecentFiles _recentFiles;

        public event Action<string> OnOpenProfile;
        public void OpenNewProfile(string filePath) {
            // Does nothing when no handler is attached.
            if (OnOpenProfile != null) {
                OnOpenProfile(filePath);
            }
        }

        public RecentFilesContorlViewModel(RecentFiles recentFiles)
            : base() {
            _recentFiles = recentFiles;
        }

        public ObservableCollection<RecentFile> RecentFiles {
            get { return _recentFiles.RecentFilesList; }
            set { _recentFiles.RecentFilesList = value; }
        }

        public ICommand OpenProfileCommand {
            get {
                // The parameter must be a string path; null is passed on, and OpenProfile treats
                // it as a new profile.
                return new RelayCommand(x => OpenNewProfile((string)x));
            }
        }
    }
}
