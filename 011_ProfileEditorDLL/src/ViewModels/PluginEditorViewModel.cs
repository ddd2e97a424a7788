/*
 * Drives the editing of one profile through a plugin editor interface. Opening loads a profile XML
 * file, hands its content to the plugin and shows the plugin's editor and summary views as named
 * tabs. Saving goes the other way: the plugin validates and returns the XML, a path comes from
 * LastProfilePath or a save dialog, and the file is written and added to the shared recent files.
 * Unsaved work combines a local flag, set when writing fails, with the plugin's own change flag.
 * SaveIfNeeded asks the user and maps the answer to a SaveResult.
 */
using BraneVio.Commands;
using BraneVio.Controls;
using AuthenticateProfileEditor.ViewModel;
using ProfileEditorCommons;
using ProfileEditorDLL.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Windows.Input;
using System.Linq;
using System.Windows.Forms;

namespace ProfileEditorDLL.ViewModels
{
    public class PluginEditorViewModel : ViewModelBase
    {
        private string lastProfilePath;
        public string LastProfilePath {
            get { return lastProfilePath; }
            private set {
                lastProfilePath = value;
                // Both names are raised because LastProfileName is derived from this path.
                OnPropertyChanged("LastProfilePath", "LastProfileName");
            }
        }

        public string LastProfileName {
            // Keeps only the file name, so C:\p\a.xml gives a.xml; null while no file has been
            // opened or saved.
            get { return LastProfilePath != null ? Path.GetFileName(LastProfilePath) : null; }
        }

        //Recent files
        private RecentFiles _recentFiles;

        internal const int ValidateTimeout = 20;

        private IPluginEditor_1_0 _PluginInterface;
        /// <summary>
        /// Set through authenticateProfileEditor, so it refers to the plugin passed to the
        /// constructor.
        /// </summary>
        public IPluginEditor_1_0 PluginInterface {
            get {
                return _PluginInterface;
            }
            private set {
                _PluginInterface = value;
            }

        }

        public PluginEditorViewModel(MultyFactorAuthenticationPlugin plugin, RecentFiles recentFiles) {
            this.authenticateProfileEditor = plugin;
            this._recentFiles = recentFiles;
            // Tabs as pairs of header text and plugin view; CreateProfile and EditProfile rebuild
            // them.
            this.Views = new ObservableCollection<KeyValuePair<string, PluginView>>();
        }

        public ObservableCollection<KeyValuePair<string, PluginView>> Views { get; private set; }

        private MultyFactorAuthenticationPlugin _authenticateProfileEditor;
        private MultyFactorAuthenticationPlugin authenticateProfileEditor {
            get {
                return _authenticateProfileEditor;
            }
            set {
                _authenticateProfileEditor = value;
                // Setting the plugin also sets PluginInterface, so both refer to the same object.
                PluginInterface = value;
            }
        }

        private int _selectedViewIndex;
        /// <summary>
        /// Setting the same index does nothing. A new index raises the change and refreshes that
        /// view only when it lies between 1 and Views.Count - 1; index 0 is not refreshed here.
        /// </summary>
        public int SelectedViewIndex {
            get { return _selectedViewIndex; }
            set {
                // Little hack here
                // If the view index has changed that means that the user wants to compare the current view
                // or that we need to display the next view after setting the profile
                // In both cases we want to refresh the view to make sure that it's showig the current profile
                if (value != _selectedViewIndex) {
                    _selectedViewIndex = value;
                    OnPropertyChanged("SelectedViewIndex");
                    if (value < Views.Count && value > 0) {
                        Views[_selectedViewIndex].Value.Refresh();
                    }
                }
            }
        }

        // Create a new profile
        internal void CreateProfile() {
            // A new profile starts clean and without a path, so the first Save opens the save
            // dialog.
            internalDirtyBit = false;
            LastProfilePath = null;
            authenticateProfileEditor.ClearProfile();
            Views.Clear();

            // Edit profile
            Views.Add(new KeyValuePair<string, PluginView> (Properties.Resources.EditHeader, PluginInterface.GetProfileEditor()));
            // Selects the editor tab while it is the only item; an index of 0 causes no refresh.
            SelectedViewIndex = 0;

            // Summary
            Views.Add(new KeyValuePair<string, PluginView>(Properties.Resources.SummaryHeader, PluginInterface.GetSummaryViewer()));

            // If the plugin returns null for either view, creation fails and the caller shows the
            // message.
            if (Views.Any(v => v.Value == null))
            {
                throw new Exception(Properties.Resources.UCNull);
            }
        }


        internal void EditProfile(string path) {
            internalDirtyBit = false;
            // The file is loaded first, so a bad file throws before the plugin's profile or the
            // tabs are touched.
            Profile profile = LoadProfile(path);
            LoadPlugin(profile.Solution);
            LastProfilePath = path;
            PluginInterface.SetProfile(profile.ProfileXml);

            // Get all available views
            try
            {
                Views.Clear();
                Views.Add(new KeyValuePair<string, PluginView>(Properties.Resources.EditHeader, PluginInterface.GetProfileEditor()));
                Views.Add(new KeyValuePair<string, PluginView>(Properties.Resources.SummaryHeader, PluginInterface.GetSummaryViewer()));
                // Opens on the summary tab; if the index was not already 1, the setter refreshes
                // that view so it shows the profile just set.
                SelectedViewIndex = 1;
            }
            catch (Exception e)
            {
                // Clears the profile handed to the plugin when its tabs cannot be built, then
                // rethrows.
                PluginInterface.ClearProfile();
                throw e;
            }

            if (Views.Any(v => v.Value == null))
            {
                PluginInterface.ClearProfile();
                throw new Exception(Properties.Resources.UCNull);
            }
        }

        // Load the profile
        private Profile LoadProfile(string path) {
            try {
                // Ensure it's well formed xml
                XmlDocument profileDocument = new XmlDocument();
                profileDocument.Load(path);

                // Exceptions from Profile other than the three caught below pass through
                // unchanged.
                Profile profile = new Profile(profileDocument);
                // The path enters the recent files as soon as the file parses, before the plugin
                // receives the profile.
                _recentFiles.AddFile(path);
                return profile;
            }
            catch (XmlException) {
                // Each known failure becomes the same OpenFailed wrapper with a specific reason.
                throw new Exception(string.Format(Properties.Resources.OpenFailed, Properties.Resources.LoadParseFailure));
            }
            catch (FileNotFoundException) {
                throw new Exception(string.Format(Properties.Resources.OpenFailed, Properties.Resources.ProfileNotExists));
            }
            catch (UnauthorizedAccessException) {
                throw new Exception(string.Format(Properties.Resources.OpenFailed, Properties.Resources.Unauthorized));
            }
        }

        // Get the profile
        internal XmlDocument GetProfile() {
            // Asks the plugin to validate before taking its XML; SaveProfile catches whatever
            // either call throws.
            PluginInterface.ValidateProfile();
            return PluginInterface.GetProfile();
        }

        // Load plugin if not already loaded
        private void LoadPlugin(Guid solutionGuid) {
            if(PluginInterface == null || !PluginInterface.Solution.PluginGuid.Equals(solutionGuid)) {
                // Load the plugin
                PluginInterface = authenticateProfileEditor;
            }
        }

        // Refresh all views
        public void Refresh()
        {
            foreach (var view in Views)
            {
                view.Value.Refresh();
            }
        }

        // BUTTONS
        public ICommand NewProfileCommand {
            // A new RelayCommand is built on each get.
            get {
                return new RelayCommand((object x) => {
                    try {
                        // Canceled and Error stop here. Success (saved or declined), Failed and
                        // None (nothing unsaved) go on to create the profile.
                        switch (SaveIfNeeded()) {
                            case SaveResult.Success:
                            case SaveResult.Failed:
                            case SaveResult.None:
                                CreateProfile();
                                break;
                        }
                        
                    }
                    catch (Exception e) {
                        string error = !string.IsNullOrEmpty(e.Message) ? e.Message : Properties.Resources.UnknownError;
                        HandleException(string.Format(Properties.Resources.CreateProfileFailed, error));
                    }
                });
            }
        }

        public ICommand SaveCommand {
            get {
                return new RelayCommand((object x) => {
                    // Once save is called, we keep the file name so that next save will add into the same file
                    SaveProfile(LastProfilePath);
                });
            }
        }

        public ICommand SaveAsCommand {
            get {
                return new RelayCommand((object x) => {
                    // No path is given, so SaveProfile always asks for a file.
                    SaveProfile();
                });
            }
        }

        public ICommand ShowInfoCommand {
            get {
                return new RelayCommand((object x) => {
                    try {
                        string info = PluginInterface.GetInfo();
                        // A null info text is reported as an error instead of opening an empty
                        // window.
                        if (info == null) {
                            Info.ShowError(string.Format(Properties.Resources.FailedToShowInfo, Properties.Resources.InfoIsNull));
                        }
                        else {
                            // The title is the InfoTitle format filled with the plugin solution's
                            // title.
                            Info.ShowInfo(info, string.Format(Properties.Resources.InfoTitle, PluginInterface.Solution.Title));
                        }
                    }
                    catch (Exception e) {
                        string error = !string.IsNullOrEmpty(e.Message) ? e.Message : Properties.Resources.UnknownError;
                        HandleException(string.Format(Properties.Resources.FailedToShowInfo, error));
                    }
                });
            }
        }

        public string GetInfo() {
            return PluginInterface.GetInfo();
        }

        // Get the link for plugin help
        public Uri GetHelp() {
            return PluginInterface.GetHelp();
        }

        // Save the profile
        private bool SaveProfile(string selectedFile = null) {
            try {
                // The busy overlay is raised during validation; the finally block lowers it, also
                // after the early returns.
                ViewModelEventAggregator.ShowModal(true, Properties.Resources.ValidatingProfile);
                XmlDocument profile = GetProfile();
                if (profile == null) {
                    HandleException(string.Format(Properties.Resources.SaveProfileFailed, Properties.Resources.GetProfileNull));
                    return false;
                }
                try {
                    ViewModelEventAggregator.ShowModal(true, Properties.Resources.SavingProfile);
                    if (string.IsNullOrEmpty(selectedFile)) {
                        // Runs the dialog through the application dispatcher; Invoke waits, so
                        // selectedFile holds the choice once it returns.
                        InvokeInDispatcher(new Action(() =>
                        {
                            selectedFile = AskUserForFilePath();
                        }));
                    }
                    // An empty result means the dialog was cancelled.
                    if (string.IsNullOrEmpty(selectedFile)) {
                        return false;
                    }

                    profile.Save(selectedFile);
                    _recentFiles.AddFile(selectedFile);
                }
                catch (Exception e) {
                    // A failed write marks the data as unsaved, so SaveIfNeeded still asks before
                    // the profile is dropped.
                    internalDirtyBit = true;
                    string error = !string.IsNullOrEmpty(e.Message) ? e.Message : Properties.Resources.UnknownError;
                    HandleException(string.Format(Properties.Resources.SaveProfileFailed, error));
                    return false;
                }
                // Reached only after a successful write: clears the flag and makes this file the
                // target of later Save calls.
                internalDirtyBit = false;
                LastProfilePath = selectedFile;
                return true;
            }
            catch (InvalidProfileException e) {
                // Validation failures land here; an empty message falls back to
                // InvalidProfileError.
                string error = !string.IsNullOrEmpty(e.Message) ? e.Message : Properties.Resources.InvalidProfileError;
                HandleException(string.Format(Properties.Resources.SaveProfileFailed, error));
                return false;
            }
            catch (Exception e) {
                string error = !string.IsNullOrEmpty(e.Message) ? e.Message : Properties.Resources.UnknownError;
                HandleException(string.Format(Properties.Resources.SaveProfileFailed, error));
                return false;
            }
            finally {
                ViewModelEventAggregator.ShowModal(false, "");
            }
        }

        private void HandleException(string msg) {
            Info.ShowError(msg);
        }

        private void InvokeInDispatcher(Action action) {
            System.Windows.Application.Current.Dispatcher.Invoke(action);
        }

        //Opens the File Save As Dialog
        private string AskUserForFilePath() {
            //Define the File Dialog options and properties
            SaveFileDialog fileDialog = new SaveFileDialog();
            fileDialog.DefaultExt = ".xml";
            // The filter pairs the label shown with the *.xml pattern, separated by a bar.
            fileDialog.Filter = string.Format("{0} (*.xml)|*.xml", Properties.Resources.MainViewModelOpenFileDialogXML);
            fileDialog.FilterIndex = 1;
            // Checking in FileOk keeps the dialog open on a rejected path, because setting Cancel
            // stops it from closing.
            fileDialog.FileOk += (object sender, System.ComponentModel.CancelEventArgs e) =>
            {
                try
                {
                    // Paths over 250 characters are refused; for example, a 251-character path
                    // shows FileTooLong and the dialog stays open.
                    if (fileDialog.FileName.Length > 250)
                    {
                        HandleException(Properties.Resources.FileTooLong);
                        e.Cancel = true;
                    }

                }
                catch (PathTooLongException)
                {
                    HandleException(Properties.Resources.FileTooLong);
                    e.Cancel = true;
                }
                catch (System.Exception err)
                {
                    HandleException(err.Message);
                    e.Cancel = true;
                }
            };

            // An empty string is returned on cancel, which SaveProfile treats as no file chosen.
            string selectedFile = string.Empty;
            if (fileDialog.ShowDialog() == DialogResult.OK) {
                selectedFile = fileDialog.FileName;
            }

            //Returns the Selected Path
            return selectedFile;
        }

        /// <summary>
        /// SaveIfNeeded returns None when nothing is unsaved, Canceled on cancel or a failed save,
        /// Error on an exception, and Success otherwise.
        /// </summary>
        internal enum SaveResult
        {
            Success,
            Failed,
            Canceled,
            Error,
            None
        }

        /// <summary>
        /// Set when writing the file fails, and cleared by a successful save, a new profile or an
        /// opened profile.
        /// </summary>
        private bool internalDirtyBit = false;
        private bool UnsavedDataExist {
            get {
                // Either source counts: a failed write or changes reported by the plugin.
                return internalDirtyBit || PluginInterface.IsProfileChanged;
            }
        }

        //Determines if the profile has been modified while in use, and offers to save the profile if it has been changed.
        internal SaveResult SaveIfNeeded() {
            try {
                // Starts as false, which the checks below treat like the answer No.
                bool? save = false;
                if (UnsavedDataExist) {
                    InvokeInDispatcher(new Action(() =>
                    {
                        // The answer comes back through the callback into save, which the checks
                        // below read.
                        MessageBoxView.AskOrCancel(Properties.Resources.MessageBoxTitle, Properties.Resources.DoYouWantToSave, (bool? res) => { save = res; }, false);
                    }));
                }
                else {
                    return SaveResult.None;
                }
                
                //Handle the message box user's choice
                if (!save.HasValue) {
                    //Cancel was chosen
                    return SaveResult.Canceled;
                }
                else if (save.Value && !SaveProfile(LastProfilePath)) {
                    //Save was chosen, return canceled <OR> save failed
                    return SaveResult.Canceled;
                }
                else {
                    //Save was chosen, and saved successfully -OR- No was chosen
                    return SaveResult.Success;
                }
            }
            catch (Exception e) {
                // Any exception is shown and turned into Error.
                string error = !string.IsNullOrEmpty(e.Message) ? e.Message : Properties.Resources.UnknownError;
                HandleException(error);
                return SaveResult.Error;
            }
        }

        internal void Save() {
            // Reuses the last path; with none, SaveProfile falls back to the dialog.
            SaveProfile(LastProfilePath);
        }

        internal void SaveAs() {
            SaveProfile();
        }
    }
}
