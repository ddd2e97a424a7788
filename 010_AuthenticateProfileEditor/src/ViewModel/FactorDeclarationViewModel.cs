/*
 * Presents one declared authentication factor for editing. Its properties read and write the
 * string-valued parameters of a FactorModel built in the constructor. They cover PIN length
 * limits, the soft/secure preference, smart card OIDs, reader, replay and certificates. Commands
 * open a modal settings window bound to this object, add certificate files after checks for
 * duplicates and the validity period, and remove certificates. Each FactorParameterViewModel's
 * validation raises the static ErrorCheck event. This object recomputes allFactorsIsClear from it,
 * and that flag gates closing the settings window and drives FactorDeclarationHasErrors. Equality
 * and hashing use the definition's display name.
 */
using System.Windows;
using System.Windows.Controls;
using AuthenticateProfileEditor.Helper;
using AuthenticateProfileEditor.Helper.Converters;
using AuthenticateProfileEditor.Model;
using AuthenticateProfileEditor.View.Behaviors;
using AuthenticateProfileEditor.Properties;
using BraneVio.Commands;
using BraneVio.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace AuthenticateProfileEditor.ViewModel
{
    using AuthenticateProfileEditor.View;
    using Microsoft.Win32;
    using System;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

    public class FactorDeclarationViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// The model behind nearly every property here. It is created in the constructor, and most
        /// properties dereference it without null checks.
        /// </summary>
        public FactorModel factorModel;
        private bool condition;
        /// <summary>
        /// Holds view models only for the definition's parameters that are not read-only.
        /// </summary>
        ObservableCollection<FactorParameterViewModel> factorParameters;

        /// <summary>
        /// Starts true and is recomputed on each ErrorCheck. It is read by CloseWindowCommand's
        /// CanExecute and by FactorDeclarationHasErrors.
        /// </summary>
        private bool allFactorsIsClear = true;
        /// <summary>
        /// Written by onOIDValidationError: false when a validation error is added, true when one
        /// is removed.
        /// </summary>
        private Boolean isOIDValid = true;
        #endregion
        #region Properties


        public bool IsSoftBT
        {
            get
            {
                return factorModel.FactorDef.isSoftBT;
            }
        }

        public bool IsPTD
        {
            get
            {
                return factorModel.FactorDef.isPTD;
            }
        }

        public bool IsSmartCard
        {
            get
            {
                return factorModel.FactorDef.isSmartCard;
            }
        }

        /// <summary>
        /// PreferSecure and PreferSoft share one string parameter holding "true" or "false", and
        /// each setter raises change notifications for both names. If the stored value is neither
        /// string, both read false.
        /// </summary>
        public bool PreferSecure
        {
            get
            {
                return factorModel.PreferSoftBt.Value == "false";
            }
            set
            {
                factorModel.PreferSoftBt.Value = value ? "false" : "true";
                OnPropertyChanged("PreferSecure", "PreferSoft");
            }
        }

        public bool PreferSoft
        {
            get
            {
                return factorModel.PreferSoftBt.Value == "true";
            }
            set
            {
                factorModel.PreferSoftBt.Value = value ? "true" : "false";
                OnPropertyChanged("PreferSecure", "PreferSoft");
            }
        }

        /// <summary>
        /// Setting a new length also caps PinMinUnique's maximum at that length and lowers
        /// PinMinUnique if it is larger. For example, changing the length from 6 to 4 while
        /// PinMinUnique is 5 sets the maximum to 4, then sets PinMinUnique to 4.
        /// </summary>
        public int PinMinLength
        {
            get
            {
                return factorModel.PinMinLengthValue;
            }
            set
            {
                factorModel.PinMinLength.Value = value.ToString();
                this.PinMinUniqueMax = value;
                OnPropertyChanged("PinMinLength", "PinMinUniqueMax");

                // Runs after PinMinUniqueMax is updated, so the clamped value fits the new
                // maximum.
                if (this.PinMinUnique > value)
                {
                    this.PinMinUnique = value;
                }
            }
        }

        /// <summary>
        /// Reads and writes the bound on the parameter definition itself, not on the value.
        /// </summary>
        public int PinMinLengthMin
        {
            get
            {
                return factorModel.PinMinLength.ParameterDef.Min;
            }
            set
            {
                factorModel.PinMinLength.ParameterDef.Min = value;
                OnPropertyChanged("PinMinLengthMin");
            }
        }

        public int PinMinLengthMax
        {
            get
            {
                return factorModel.PinMinLength.ParameterDef.Max;
            }
            set
            {
                factorModel.PinMinLength.ParameterDef.Max = value;
                OnPropertyChanged("PinMinLengthMax");
            }
        }

        /// <summary>
        /// The setter does no range check itself. It is kept within the length only by the clamp in
        /// PinMinLength.
        /// </summary>
        public int PinMinUnique
        {
            get
            {
                return factorModel.PinMinUniqueValue;
            }
            set
            {
                factorModel.PinMinUnique.Value = value.ToString();
                OnPropertyChanged("PinMinUnique");
            }
        }

        public int PinMinUniqueMin
        {
            get
            {
                return factorModel.PinMinUnique.ParameterDef.Min;
            }
            set
            {
                factorModel.PinMinUnique.ParameterDef.Min = value;
                OnPropertyChanged("PinMinUniqueMin");
            }
        }

        public int PinMinUniqueMax
        {
            get
            {
                return factorModel.PinMinUnique.ParameterDef.Max;
            }
            set
            {
                factorModel.PinMinUnique.ParameterDef.Max = value;
                OnPropertyChanged("PinMinUniqueMax");
            }
        }

        /// <summary>
        /// Returns the model's own collection, so AddCertCommand and DeleteCertCommand change the
        /// model in place.
        /// </summary>
        public ObservableCollection<SmartCardCertificateParameterModel> SmartCardCertificates
        {
            get
            {
                return factorModel.SmartCardParams.SmartCardCertificates;
            }
            set
            {
                factorModel.SmartCardParams.SmartCardCertificates = value;
                OnPropertyChanged("SmartCardCertificates");
            }
        }

        /// <summary>
        /// The model stores OIDs as a comma-separated list of dotted values. The getter shows each
        /// one as its friendly name when the Oid class knows one, and otherwise as the dotted
        /// value. The setter turns each entry back into an Oid, whose string constructor accepts a
        /// dotted value or a friendly name, and stores the resulting Values joined by commas.
        /// </summary>
        public string SmartCardOids
        {
            get
            {
                var oidStringList = factorModel.SmartCardParams.SmartCardOids.Value.Split(',');
                string finalOidString = "";
                // Stays false for the first item only, so commas go only between items: "a,b"
                // builds "a", then ",b".
                bool firstIter = false;

                foreach (var oidStr in oidStringList)
                {
                    if (firstIter)
                    {
                        finalOidString += ",";
                    }

                    firstIter = true;

                    var neededOid = new Oid(oidStr);

                    // Uses the friendly name whenever one is present.
                    if (neededOid.FriendlyName != null || !String.IsNullOrEmpty(neededOid.FriendlyName))
                    {
                        finalOidString += neededOid.FriendlyName;
                    }
                    else
                    {
                        finalOidString += neededOid.Value;
                    }
                }

                return finalOidString;
            }
            set
            {
                string[] oids = value.Split(',');
                string oidsAsBytesAsString = "";
                bool first = false;
                
                foreach (var oid in oids)
                {
                    if (first)
                    {
                        oidsAsBytesAsString += ",";
                    }

                    // Same separator logic as in the getter.
                    first = true;

                    var neededOid = new Oid(oid);

                    oidsAsBytesAsString += neededOid.Value;
                }

                factorModel.SmartCardParams.SmartCardOids.Value = oidsAsBytesAsString;
                OnPropertyChanged("SmartCardOids");
            }
        }

        public string SmartCardReaderName
        {
            get
            {
                return factorModel.SmartCardParams.SmartCardReaderName.Value;
            }
            set
            {
                factorModel.SmartCardParams.SmartCardReaderName.Value = value;
                OnPropertyChanged("SmartCardReaderName");
            }
        }

        /// <summary>
        /// Any stored value other than "true" reads as false.
        /// </summary>
        public bool SmartCardReplay
        {
            get
            {
                return factorModel.SmartCardParams.SmartCardReplay.Value == "true";
            }
            set
            {
                factorModel.SmartCardParams.SmartCardReplay.Value = value ? "true" : "false";
                OnPropertyChanged("SmartCardReplay");
            }
        }




        /// <summary>
        /// Besides renaming, setting this marks the whole profile as changed through the static
        /// IsProfileChanged flag. Because the constructor also sets Name, creating an instance sets
        /// that flag too.
        /// </summary>
        public string Name
        {
            get
            {
                return factorModel.Name;
            }
            set
            {
                factorModel.Name = value;
                OnPropertyChanged("Name");
                MultyFactorAuthenticationPluginModel.IsProfileChanged = true;
            }
        }

        public ObservableCollection<FactorParameterViewModel> FactorParameters
        {
            get
            {
                return factorParameters;
            }
            set
            {
                factorParameters = value;
                OnPropertyChanged("FactorParameters");
            }
        }




        /// <summary>
        /// Set by EditFactorCommand just before the settings dialog is shown, and reset to null by
        /// CloseWindowCommand.
        /// </summary>
        Window Win { get; set; }

        #endregion

        #region Commands
        /// <summary>
        /// Closing is allowed only while the dialog is open and the last ErrorCheck found no
        /// parameter errors. After closing, Win is cleared, so the command stays disabled until
        /// EditFactorCommand runs again.
        /// </summary>
        public ICommand CloseWindowCommand
        {
            get
            {
                return new RelayCommand(
                            x =>
                            {
                                Win.Close();
                                Win = null;
                            },
                            c =>
                            {
                                return Win != null && allFactorsIsClear;
                            }
                );
            }
        }

        /// <summary>
        /// Picks one .cer file and records it as a smart card certificate, identified by a SHA-256
        /// hash of the file. CanExecute allows this only while fewer than five certificates are
        /// present.
        /// </summary>
        public ICommand AddCertCommand
        {
            get
            {
                return new RelayCommand(
                            x =>
                            {
                                // Open Dialog
                                bool? res;
                                OpenFileDialog fileDialog = new OpenFileDialog();
                                fileDialog.DefaultExt = ".cer";
                                fileDialog.Filter = String.Format("{0} (*.cer)|*.cer", Resources.OpenCertificateFileDialogFilter);
                                fileDialog.Multiselect = false;

                                res = null;
                                // Shows the dialog through the application dispatcher and captures
                                // the result in the closure. A cancelled dialog returns false and
                                // nothing else happens.
                                Application.Current.Dispatcher.Invoke((Action)(() => { res = fileDialog.ShowDialog(); }));

                                if (res != null && res.Value == true)
                                {
                                    FileStream fs = null;

                                    // Validate certificate
                                    try
                                    {
                                        // The file is opened read-only and allows other readers.
                                        fs = new FileStream(fileDialog.FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                                        fs.Position = 0;
                                        byte[] hashValue = SHA256.Create().ComputeHash(fs);
                                        // Hashes the whole file and writes the hash as lowercase
                                        // hex with no dashes. For example, bytes AB 01 give
                                        // "AB-01", then "ab01". This string is compared with
                                        // existing entries and stored as CertThumbprint.
                                        string thumbprintText = BitConverter.ToString(hashValue).Replace("-", string.Empty).ToLower();

                                        // Closed before X509Certificate2 reads the same file
                                        // again. The finally block closes it again for the paths
                                        // that throw.
                                        fs.Close();

                                        // A duplicate triggers a warning and a return that skips
                                        // the OnPropertyChanged call below, though the finally
                                        // block still runs.
                                        if (SmartCardCertificates.Any(cert => cert.CertThumbprint.Value == thumbprintText))
                                        {
                                            MessageBoxView.Warn(Resources.Title, Resources.SmartCardInvalidCertWarning, Resources.SmartCardDuplicateCertWarning, false);
                                            return;
                                        }

                                        // Throws if the file is not a certificate it can parse.
                                        // The catch below reports that as a format warning.
                                        X509Certificate2 cert = new X509Certificate2(fileDialog.FileName);

                                        // Compares the local current time with the certificate's
                                        // validity window. A certificate that is expired or not
                                        // yet valid gets a warning and is not added.
                                        if (DateTime.Now > cert.NotAfter || DateTime.Now < cert.NotBefore)
                                        {
                                            MessageBoxView.Warn(Resources.Title, Resources.SmartCardInvalidCertWarning, Resources.SmartCardCertExpired, false);
                                        }
                                        else
                                        {
                                            // Each new entry is built from the definition's
                                            // certificate template. Only the file name, without
                                            // its folder, and the hash are filled in.
                                            SmartCardCertificateParameterModel smartToAdd = new SmartCardCertificateParameterModel(factorModel.FactorDef.SmartCardParameters.SmartCardCertificate);
                                            smartToAdd.FileName.Value = Path.GetFileName(fileDialog.FileName);
                                            smartToAdd.CertThumbprint.Value = thumbprintText;
                                            SmartCardCertificates.Add(smartToAdd);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // Any failure in reading, hashing or parsing ends here
                                        // with the same invalid-format message.
                                        MessageBoxView.Warn(Resources.Title, Resources.SmartCardInvalidCertWarning, Resources.SmartCardInvalidCertFormatWarning, false);
                                    }
                                    finally
                                    {
                                        if (fs != null)
                                        {
                                            fs.Close();
                                        }
                                    }

                                    // Also raised after an expiry or format warning, even though
                                    // the collection did not change.
                                    OnPropertyChanged("SmartCardCertificates");
                                }
                            },
                            (c) =>
                            {
                                return SmartCardCertificates.Count < 5;
                            }
                );
            }
        }

        public ICommand DeleteCertCommand
        {
            get
            {
                return new RelayCommand(
                            x =>
                            {
                                // Expects the certificate model of the clicked item as the command
                                // parameter and removes it by its index.
                                var certToRemove = x as SmartCardCertificateParameterModel;

                                int index = SmartCardCertificates.IndexOf(certToRemove);
                                SmartCardCertificates.RemoveAt(index);
                                OnPropertyChanged("SmartCardCertificates");
                            }
                );
            }
        }

        /// <summary>
        /// Each read returns a new OIDValueRule, and assignments are ignored.
        /// </summary>
        public ValidationRule OIDValidationRule
        {
            get
            {
                return new OIDValueRule();
            }
            set { }
        }

        void onOIDValidationError(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added)
            {
                isOIDValid = false;
                return;
            }

            isOIDValid = true;
        }

        /// <summary>
        /// Exposes the private handler as a delegate so a binding can attach it to validation error
        /// events.
        /// </summary>
        public EventHandler<ValidationErrorEventArgs> OnOIDValidationError
        {
            get
            {
                return onOIDValidationError;
            }
        }

        /// <summary>
        /// Relies on allFactorsIsClear as of the last ErrorCheck. When errors exist, it lists the
        /// Error text of each failing parameter under a heading, shows one warning and returns
        /// true. Otherwise it returns false without a dialog.
        /// </summary>
        public bool FactorDeclarationHasErrors()
        {
            // Factor params check
            if (!allFactorsIsClear)
            {
                var paramErrors = from actionParam
                              in this.FactorParameters
                              where actionParam.HasError
                              select actionParam;

                var errorMessage = Resources.EditActionParametersError;
                foreach (var param in paramErrors)
                {
                    errorMessage += "\n" + param.Error;
                }

                MessageBoxView.Warn(Resources.Title, Resources.CustomeCombinationErrorTitle, errorMessage, false);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Opens a 500 by 300 modal settings window whose DataContext is this object. Win is
        /// assigned before ShowDialog, which blocks, so CloseWindowCommand can act on it.
        /// </summary>
        public ICommand EditFactorCommand
        {
            get
            {
                return new RelayCommand((x) =>
                {
                    FactorSettingsView window = new FactorSettingsView();
                    window.DataContext = this;
                    window.Width = 500;
                    window.Height = 300;
                    window.Title = this.DefinitionName;

                    Win = window;

                    window.ShowDialog();
                });
            }
        }

        public string DefinitionName
        {
            get
            {
                return factorModel.FactorDef.DisplayName;
            }
        }

        /// <summary>
        /// Inserts the definition's display name into a resource format string.
        /// </summary>
        public string DefinitionTitle
        {
            get
            {
                return String.Format(Resources.FactorDeclerationTitle, factorModel.FactorDef.DisplayName);
            }
        }

        /// <summary>
        /// Like Name, any assignment also marks the profile as changed.
        /// </summary>
        public bool Condition
        {
            get
            {
                return condition;
            }
            set
            {
                condition = value;
                OnPropertyChanged("Condition");
                MultyFactorAuthenticationPluginModel.IsProfileChanged = true;
            }
        }

        #endregion
        #region Constructor

        /// <summary>
        /// Without a given name, the name is the definition name with a new GUID appended directly,
        /// so each default declaration gets a distinct Name. Every parameter of the definition is
        /// added to the model, but only the editable ones get a view model. The PIN and preference
        /// parameters are then created from their own definitions.
        /// </summary>
        public FactorDeclarationViewModel(FactorDefinition fd, string defName = null)
        {
            defName = defName ?? (fd.Name + Guid.NewGuid());
            factorModel = new FactorModel(fd, null);
            FactorParameters = new ObservableCollection<FactorParameterViewModel>();
            this.Name = defName;

            foreach (var p in fd.Parameters)
            {
                var tempNewPar = new ParameterModel(p);
                factorModel.Parameters.Add(tempNewPar);

                if(!p.ReadOnly) FactorParameters.Add(new FactorParameterViewModel(tempNewPar));
            }

            factorModel.PinMinLength = new ParameterModel(fd.PinMinLength);
            factorModel.PinMinUnique = new ParameterModel(fd.PinMinUnique);
            factorModel.PreferSoftBt = new ParameterModel(fd.PreferSoftBt);

            // ErrorCheck is static, so this handler runs whenever any parameter view model
            // validates, including those of other declarations. It then rechecks only this
            // object's list.
            FactorParameterViewModel.ErrorCheck += FactorParameterViewModel_ErrorCheck;
        }
        #endregion
        #region Methods

        void FactorParameterViewModel_ErrorCheck()
        {
            // Uses each parameter's HasError, which is updated only when that parameter's indexer
            // is read by validation.
            allFactorsIsClear = !this.FactorParameters.Any(p => p.HasError);
        }

        #endregion
        #region Override

        public override string ToString()
        {
            return (factorModel.FactorDef.DisplayName);
        }

        /// <summary>
        /// Two declarations of the same factor definition are equal even when their Names differ.
        /// GetHashCode uses the same key, so the two stay consistent.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is FactorDeclarationViewModel))
                return false;

            return (obj as FactorDeclarationViewModel).DefinitionName == this.DefinitionName;
        }

        public override int GetHashCode()
        {
            return this.DefinitionName.GetHashCode();

        }

        #endregion
    }
}
