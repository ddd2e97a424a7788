/*
 * Bindable data for one recent file entry: when it was last saved, its name, its path and its
 * solution icon. Each setter stores the value and then raises a change for that property, so bound
 * views update.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using BraneVio.Commands;

namespace ProfileEditorDLL.ViewModels
{
    // Model for a single recent file
    public class RecentFileViewModel : ViewModelBase
    {
        private DateTime lastSaved;
        public DateTime LastSaved
        {
            get { return lastSaved; }
            set
            {
                lastSaved = value;
                // Also raises LastSavedString, so bindings to that name are read again when the
                // date changes.
                OnPropertyChanged("LastSaved", "LastSavedString");
            }
        }

        private string _FileName;
        public string FileName {
            get { return _FileName; }
            set {
                _FileName = value;
                OnPropertyChanged("FileName");
            }
        }

        private string _FilePath;
        public string FilePath {
            get { return _FilePath; }
            set {
                _FilePath = value;
                OnPropertyChanged("FilePath");
            }
        }

        // Plugin solution icon
        private ImageSource _SolutionIcon;
        public ImageSource SolutionIcon {
            get { return _SolutionIcon; }
            set {
                _SolutionIcon = value;
                OnPropertyChanged("SolutionIcon");
            }
        }
    }
}
