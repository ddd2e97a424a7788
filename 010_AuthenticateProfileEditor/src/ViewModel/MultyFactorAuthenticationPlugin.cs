/*
 * Presents the MFA profile editor to a host through IPluginEditor_1_0. It creates one editor view
 * model and one summary view model that reads from it, and hands out views bound to them. Loading,
 * clearing, validating and reading the profile are passed on to the editor view model or the
 * plugin model. Clearing, loading and opening the editor reset the static IsProfileChanged flag.
 * Help files are extracted into a temp folder during Init and deleted in Deinit, and GetHelp
 * returns a URI only after Init has extracted them successfully.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using AuthenticateProfileEditor.Model;
using AuthenticateProfileEditor.Properties;
using AuthenticateProfileEditor.View;
using ProfileEditorCommons;
using System.Xml;
using BraneVio;

namespace AuthenticateProfileEditor.ViewModel
{
    public class MultyFactorAuthenticationPlugin : IPluginEditor_1_0
    {
        private string helpCacheFolder;
        private Uri helpUri;
        private MultyFactorAuthenticationPluginModel _pluginModel;
        private MFAPluginEditorViewModel _editorViewModel;
        private MFAPluginSummaryViewModel _summaryViewModel;
        private MFAPluginEditorView _editorView;
        private MFAPluginSummaryView _summaryView;

        public MultyFactorAuthenticationPlugin()
        {
            _editorViewModel = new MFAPluginEditorViewModel();
            _summaryViewModel = new MFAPluginSummaryViewModel(_editorViewModel);
            _pluginModel = _editorViewModel.PluginModel;

            // Removes all whitespace from the solution title. For example, "My Suite" becomes the
            // folder "MySuiteHelpCache" under the temp path.
            var sanitazedSolutionTitle = Regex.Replace(Solution.Title, @"\s+", "");
            helpCacheFolder = Path.Combine(Path.GetTempPath(), sanitazedSolutionTitle + @"HelpCache");
            helpUri = null;
        }
    
        public void ClearProfile()
        {
            _editorViewModel.Reset();
            MultyFactorAuthenticationPluginModel.IsProfileChanged = false;
        }

        public void Deinit()
        {
            try
            {
                // Deletes the folder recursively, and any failure, such as the folder not
                // existing, is swallowed.
                Directory.Delete(helpCacheFolder, true);
            }
            catch { }
        }

        public Uri GetHelp()
        {
            // helpUri is set only when extraction in Init succeeded. Otherwise this throws
            // PluginGeneralException naming the folder.
            if (helpUri != null)
            {
                return helpUri;
            }

            throw new PluginGeneralException(string.Format(Resources.FailedToExtractHelpFiles, helpCacheFolder));
        }

        public Icon GetIcon()
        {
            return Resources.IPTwMFA;
        }

        public string GetInfo()
        {
            // Replaces the "@0@" placeholder with the executing assembly's version.
            return Resources.Info1.Replace("@0@", this.GetVersion().ToString());
        }

        public XmlDocument GetProfile()
        {
            return _pluginModel.GetProfile();
        }

        public PluginView GetProfileEditor()
        {
            // Actions are loaded before the view is bound, and change notifications are raised so
            // the new view shows current values. The flag is cleared last, so any change recorded
            // during this setup is discarded.
            _editorViewModel.LoadActions();
            _editorView = new MFAPluginEditorView { DataContext = _editorViewModel };
            _editorViewModel.RaiseOnPropertyChanged();
            MultyFactorAuthenticationPluginModel.IsProfileChanged = false;
            return _editorView;
        }

        public PluginView GetSummaryViewer()
        {
            // A new view is created on each call, but it shares the same summary view model, so it
            // shows the editor's current state.
            _summaryView = new MFAPluginSummaryView { DataContext = _summaryViewModel };
            return _summaryView;
        }

        public Version GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        public void Init()
        {
            // If extraction fails, the error is swallowed, helpUri stays null and EulaUri is left
            // unset.
            try
            {
                BraneVio.Utils.ExtractHelpFiles(helpCacheFolder, Assembly.GetExecutingAssembly());
                helpUri = new Uri(Path.Combine(helpCacheFolder, "default.htm"));
                _editorViewModel.EulaUri = new Uri(Path.Combine(helpCacheFolder, "TelemetryEula.htm"));
            }
            catch { }
        }

        public bool IsProfileChanged
        {
            get
            {
                return MultyFactorAuthenticationPluginModel.IsProfileChanged;
            }
        }

        public void SetProfile(XmlDocument profile)
        {
            // Actions are loaded before the profile is applied. The flag is reset before
            // Reinitialize runs, so anything Reinitialize marks as changed stays flagged.
            _editorViewModel.LoadActions();
            _editorViewModel.SetProfile(profile);
            MultyFactorAuthenticationPluginModel.IsProfileChanged = false;
            _editorViewModel.Reinitialize();
        }

        public SolutionFramework Solution
        {
            get { return _pluginModel.Solution; }
        }

        public void ValidateProfile()
        {
            //Sync models with UIs
            _editorViewModel.PrepareForSave();
            //Run validations within models:
            _pluginModel.ValidateProfile();
        }
    }
}
