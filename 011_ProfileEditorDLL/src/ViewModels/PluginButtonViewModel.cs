/*
 * Decides which control a plugin's area shows: the recent files list or the profile editor. The
 * constructor loads the recent files and creates one editor view model and view that share them.
 * It then starts on the recent files control, whose open requests come back to OpenProfile.
 * OpenProfile edits the given path or, for null, creates a new profile, and switches to the editor
 * only on success. The save members act only while the editor is showing, and errors go to
 * Info.ShowError.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using BraneVio.Commands;
using AuthenticateProfileEditor.ViewModel;
using ProfileEditorDLL.Models;
using ProfileEditorDLL.Views;

namespace ProfileEditorDLL.ViewModels
{
    public class PluginButtonViewModel : ViewModelBase
    {
        private ImageSource _SolutionIcon;
        private RecentFiles _recentFiles;
        private PluginEditorViewModel pluginEditorViewModel;
        private PluginEditorView pluginEditorView;
        /// <summary>
        /// Backing field for PluginControl; it holds either pluginRecentFiles or pluginEditorView.
        /// </summary>
        private UserControl pluginControl;
        private RecentFileControlView pluginRecentFiles;

        // Plugin solution icon
        public ImageSource SolutionIcon {
            get { return _SolutionIcon; }
            set {
                _SolutionIcon = value;
                OnPropertyChanged("SolutionIcon");
            }
        }

        // Provide plugin info
        public string GetInfo() {
            return pluginEditorViewModel.GetInfo();
        }

        // Get the link for plugin help
        public Uri GetHelp() {
            return pluginEditorViewModel.GetHelp();
        }


        // Edit existing profile
        public void OpenProfile(string path) {
            // Open profile
            if (path != null) {
                try {
                    pluginEditorViewModel.EditProfile(path);
                    // Switches only after EditProfile succeeds, so a failed open leaves the recent
                    // files list on screen.
                    PluginControl = pluginEditorView;
                    _recentFiles.AddFile(path);
                }
                catch (Exception e) {
                    _recentFiles.RemoveFile(path, true);// We don't want to delete the file, just remove it from the MRU list
                    // Raised so that bindings to RecentFiles read the list again after the
                    // removal.
                    OnPropertyChanged("RecentFiles");
                    string error = string.IsNullOrEmpty(e.Message) ? Properties.Resources.UnknownError : e.Message;
                    HandleException(string.Format(error));
                }
            }
            // Create new profile
            else {
                try {
                    // A null path means a new, empty profile.
                    pluginEditorViewModel.CreateProfile();
                    PluginControl = pluginEditorView;
                }
                catch (Exception e) {
                    string error = string.IsNullOrEmpty(e.Message) ? Properties.Resources.UnknownError : e.Message;
                    HandleException(string.Format(Properties.Resources.CreateProfileFailed, error));
                }
            }
        }

        // Plugin specific user control
        // This is a wrapper for the parent view to get this plugin's plugin control
        public UserControl PluginControl {
            get { return pluginControl; }
            set {
                pluginControl = value;
                OnPropertyChanged("PluginControl");
            }
        }

        // Save current profile if needed
        internal PluginEditorViewModel.SaveResult SaveIfNeeded() {
            // Saving applies only while the editor is showing; on the recent files screen None is
            // returned.
            if (PluginControl is PluginEditorView) {
                return pluginEditorViewModel.SaveIfNeeded();
            }

            return PluginEditorViewModel.SaveResult.None;
        }

        // Save profile while editing
        internal void Save() {
            if (PluginControl is PluginEditorView) {
                pluginEditorViewModel.Save();
            }
        }

        // Save as profile while editing
        internal void SaveAs() {
            if (PluginControl is PluginEditorView) {
                pluginEditorViewModel.SaveAs();
            }
        }

        // Construct the plugin button
        public PluginButtonViewModel(MultyFactorAuthenticationPlugin plugin) {
            _recentFiles = new RecentFiles();
            _recentFiles.Load();

            pluginEditorViewModel = new PluginEditorViewModel(plugin, _recentFiles);
            pluginEditorView = new PluginEditorView() { DataContext = pluginEditorViewModel };

            // Add the recent files control as default
            RecentFilesContorlViewModel recentFilesContorlViewModel = new RecentFilesContorlViewModel(_recentFiles);
            // Picking a file in the list calls OpenProfile with its path.
            recentFilesContorlViewModel.OnOpenProfile += OpenProfile;
            pluginRecentFiles = new RecentFileControlView(_recentFiles) { DataContext = recentFilesContorlViewModel };
            // The recent files list is the starting screen.
            PluginControl = pluginRecentFiles;
        }

        /// <summary>
        /// Returns to the recent files list. The same view instance is reused with a new view model
        /// over the shared RecentFiles, so it shows the current entries.
        /// </summary>
        public void ShowControl() {
            RecentFilesContorlViewModel recentFilesContorlViewModel = new RecentFilesContorlViewModel(_recentFiles);
            recentFilesContorlViewModel.OnOpenProfile += new Action<string>((string x) => { OpenProfile(x); });

            pluginRecentFiles.DataContext = recentFilesContorlViewModel;
            PluginControl = pluginRecentFiles;
        }

        private void HandleException(string msg) {
            Info.ShowError(msg);
        }

        private void InvokeInDispatcher(Action action) {
            System.Windows.Application.Current.Dispatcher.Invoke(action);
        }
    }
}
