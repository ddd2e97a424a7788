/*
 * Drives the profile editor's main window. It creates one authentication plugin at construction,
 * wraps it in a PluginButtonViewModel held as SelectedPlugin, and exposes commands that forward to
 * it. The open and new commands first ask the plugin to save pending changes and stop on a
 * canceled or failed save, while exit stops only on cancel. UI-bound work goes through
 * Application.Current's dispatcher. A static event aggregator relays double-click, modal and
 * refresh notifications. Failures reach the user as error messages through HandleException.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Xml;
using AuthenticateProfileEditor.ViewModel;
using BraneVio.Commands;
using Microsoft.Win32;
using ProfileEditorDLL.Models;
using ProfileEditorDLL.Properties;

namespace ProfileEditorDLL.ViewModels
{
    /// <summary>
    /// Each event is static, so a handler stays attached, and its target stays reachable, until it
    /// is removed with -=.
    /// </summary>
    public static class ViewModelEventAggregator
    {
        /// <summary>
        /// Double Clicked on solution for new profile
        /// </summary>
        public static event Action<Guid> OnDblClickNewProfile;
        public static void DblClickNewProfile(Guid pSolution)
        {
            // The null check makes raising the event with no subscribers a no-op.
            if (OnDblClickNewProfile != null)
            {
                OnDblClickNewProfile(pSolution);
            }
        }

        /// <summary>
        /// Double Clicked on a recent profile
        /// </summary>
        public static event Action<string> OnDblClickRecentProfile;
        public static void DblClickRecentProfile(string profile)
        {
            if (OnDblClickRecentProfile != null)
            {
                OnDblClickRecentProfile(profile);
            }
        }


        /// <summary>
        /// Show modal event
        /// </summary>
        public static event Action<bool, string> OnShowModal;
        public static void ShowModal(bool show, string message)
        {
            if (OnShowModal != null)
            {
                OnShowModal(show, message);
            }
        }

        /// <summary>
        /// Refresh list event
        /// </summary>
        public static event Action OnRefreshList;
        public static void RefreshList()
        {
            if (OnRefreshList != null)
            {
                OnRefreshList();
            }
        }
    }
    /// <summary>
    /// Holds the one selected plugin and exposes the window's commands, each of which does nothing
    /// while SelectedPlugin is null.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        #region Members

        private MultyFactorAuthenticationPlugin _authenticateProfileEditor;
        private PluginButtonViewModel _selectedPlugin;

        #endregion

        /// <summary>
        /// MainViewModel constructor
        /// </summary>
        public MainViewModel()
        {
            //listen to show modal event
            ViewModelEventAggregator.OnShowModal += (toShow, modalMessage) =>
            {
                // Both event arguments are ignored; the handler only tells bindings to re-read
                // NoModal.
                OnPropertyChanged("NoModal");
            };

            // If creating or initializing the plugin throws, SelectedPlugin stays null, so every
            // command that checks it does nothing.
            try
            {
                authenticateProfileEditor = new MultyFactorAuthenticationPlugin();
                authenticateProfileEditor.Init();

                // Invoke blocks until the action has run on the dispatcher's thread, so
                // SelectedPlugin is set before the constructor returns; Application.Current must
                // exist at this point.
                InvokeInDispatcher(() =>
                {
                    var icon = authenticateProfileEditor.GetIcon();
                    // A plugin that returns no icon gets the built-in authentication icon instead.
                    icon = icon ?? Resources.AuthenticateIcon;
                    SelectedPlugin = new PluginButtonViewModel(authenticateProfileEditor);
                    // Converts the Win32 icon handle into a WPF BitmapSource; Int32Rect.Empty
                    // takes the whole icon.
                    SelectedPlugin.SolutionIcon = Imaging.CreateBitmapSourceFromHIcon(icon.Handle,
                        System.Windows.Int32Rect.Empty,
                        BitmapSizeOptions.FromEmptyOptions());
                    SelectedPlugin.ShowControl();
                });
            }
            catch (Exception ex)
            {
                // An exception with an empty message is reported as the generic unknown-error
                // text.
                var msg = !string.IsNullOrEmpty(ex.Message)
                    ? ex.Message
                    : Resources.UnknownError;
                HandleException(msg);
            }
        }



        #region Properties
        private MultyFactorAuthenticationPlugin authenticateProfileEditor
        {
            get { return _authenticateProfileEditor; }
            set { _authenticateProfileEditor = value; }
        }
        
        /// <summary>
        /// Property signifying the current selected plugin
        /// </summary>
        public PluginButtonViewModel SelectedPlugin
        {
            get { return _selectedPlugin; }
            set
            {
                _selectedPlugin = value;

                // HasSelectedPlugin is derived from this property, so both names are raised
                // together to keep bindings in step.
                OnPropertyChanged("HasSelectedPlugin", "SelectedPlugin");
            }
        }


        /// <summary>
        /// Signifying if there's any solution opened
        /// </summary>
        public bool HasSelectedPlugin
        {
            get { return SelectedPlugin != null; }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Command for opening an existing profile
        /// </summary>
        public ICommand OpenExistingFileCommand
        {
            get
            {
                // Each read of the property builds a new RelayCommand, so a binding gets a fresh
                // instance every time it reads it.
                return new RelayCommand(x =>
                {
                    if (SelectedPlugin == null)
                    {
                        return;
                    }
                    // Unsaved changes are handled before the dialog appears; a canceled or failed
                    // save leaves the current profile open.
                    var result = SelectedPlugin.SaveIfNeeded();
                    if (result == PluginEditorViewModel.SaveResult.Canceled || result == PluginEditorViewModel.SaveResult.Error)
                    {
                        return;
                    }

                    //invoke in dispatcher thread
                    InvokeInDispatcher(() =>
                    {
                        // Only one .xml file can be picked; closing the dialog without a choice
                        // opens nothing.
                        var dlg = new OpenFileDialog
                        {
                            DefaultExt = ".xml",
                            Filter = $"{Resources.MainViewModelOpenFileDialogXML} (*.xml)|*.xml",
                            Multiselect = false
                        };
                        // Show open file dialog box
                        bool? result1 = dlg.ShowDialog();
                        // Process open file dialog box results
                        if (result1 == true)
                        {
                            OpenProfile(dlg.FileName);
                        }
                    });
                },
                c => true);
            }
        }

        /// <summary>
        /// Command for exiting the application
        /// </summary>
        public ICommand ExitApplicationCommand
        {
            get
            {
                return new RelayCommand(x =>
                {
                    // With no plugin the result is null, which differs from Canceled, so the
                    // application shuts down; unlike open and new, a failed save does not block
                    // exit.
                    var result = SelectedPlugin?.SaveIfNeeded();
                    if (result != PluginEditorViewModel.SaveResult.Canceled)
                    {
                        // InvokeShutdown stops the UI dispatcher, which ends the application's
                        // message loop.
                        Application.Current.Dispatcher.InvokeShutdown();
                    }
                });
            }
        }


        /// <summary>
        /// Command for info about the currently opened solution
        /// </summary>
        public ICommand ShowEditorInfoCommand
        {
            get
            {
                return new RelayCommand(x =>
                {
                    if (SelectedPlugin != null)
                    {
                        Info.ShowInfo(SelectedPlugin.GetInfo(), Resources.ProfileEditorInfo);
                    }
                });
            }
        }

        /// <summary>
        /// Command for help about the currently opened solution
        /// </summary>
        public ICommand ShowEditorHelpCommand
        {
            get
            {
                return new RelayCommand(x =>
                {
                    if (SelectedPlugin != null)
                    {
                        Help.ShowHelp(SelectedPlugin.GetHelp(), Resources.ProfileEditorHelp);
                    }
                });
            }
        }

        /// <summary>
        /// Command for creating a new profile
        /// </summary>
        public ICommand NewProfileCommand
        {
            get
            {
                return new RelayCommand(x =>
                {
                    if (SelectedPlugin == null)
                    {
                        return;
                    }
                    var result = SelectedPlugin.SaveIfNeeded();
                    if (result == PluginEditorViewModel.SaveResult.Canceled || result == PluginEditorViewModel.SaveResult.Error)
                    {
                        return;
                    }
                    // Passes null instead of a path, since this command starts a new profile
                    // rather than loading a file.
                    SelectedPlugin.OpenProfile(null);
                });
            }
        }


        /// <summary>
        /// Command for quick saving
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                return new RelayCommand(x =>
                {
                    if (SelectedPlugin != null)
                    {
                        SelectedPlugin.Save();
                    }
                });

            }
        }

        /// <summary>
        /// Command for Saving as
        /// </summary>
        public ICommand SaveAsCommand
        {
            get
            {
                return new RelayCommand(x =>
                {
                    if (SelectedPlugin != null)
                    {
                        SelectedPlugin.SaveAs();
                    }
                });

            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Opening a profile
        /// </summary>
        /// <param name="selectedProfile">Selected profile path</param>
        private void OpenProfile(String selectedProfile)
        {
            if (SelectedPlugin == null)
            {
                return;
            }
            //currently only single selection is supported
            var xmlDoc = new XmlDocument();
            try
            {
                // Building a Profile checks the file first: it throws when no ManagedElement
                // exists, and a malformed component-id makes the Guid constructor throw, which the
                // general catch reports. Only after this check is the path handed to the plugin,
                // which receives the path and not the parsed document.
                xmlDoc.Load(selectedProfile);
                var p = new Profile(xmlDoc);

                if (SelectedPlugin != null)
                {
                    SelectedPlugin.OpenProfile(selectedProfile);
                }
            }
            catch (XmlException)
            {
                // Each specific catch inserts its own reason text into the OpenFailed format;
                // XmlException covers content that is not well-formed XML.
                var msg = String.Format(Resources.OpenFailed, Resources.LoadParseFailure);
                HandleException(msg);
            }
            catch (FileNotFoundException)
            {
                // Raised when the chosen file no longer exists; a missing directory throws
                // DirectoryNotFoundException instead, which falls to the general catch.
                var msg = String.Format(Resources.OpenFailed, Resources.ProfileNotExists);
                HandleException(msg);
            }
            catch (UnauthorizedAccessException)
            {
                var msg = String.Format(Resources.OpenFailed, Resources.Unauthorized);
                HandleException(msg);
            }
            catch (Exception ex)
            {
                // An empty exception message is replaced by the generic unknown-error text before
                // formatting.
                var strErrMessage = string.IsNullOrEmpty(ex.Message) ? Resources.UnknownError : ex.Message;

                HandleException(String.Format(Resources.OpenFailed, strErrMessage));
            }
        }


        /// <summary>
        /// Showing an error message
        /// </summary>
        /// <param name="msg">Error description</param>
        private void HandleException(string msg)
        {
            // Every error path in this class ends here, so changing the presentation here changes
            // it for all of them.
            Info.ShowError(msg);
        }
        #endregion

        private void InvokeInDispatcher(Action action)
        {
            // Runs synchronously on the UI thread and waits for the action to finish before
            // returning.
            Application.Current.Dispatcher.Invoke(action);
        }

    }
}
