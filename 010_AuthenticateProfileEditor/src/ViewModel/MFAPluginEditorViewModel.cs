/*
 * Backs the editor for a multi-factor authentication profile by wrapping the shared plugin model
 * singleton. It keeps one PolicyInstanceViewModel per action and one FactorDeclarationViewModel
 * per PTD, soft-BT or smart-card factor definition. LoadActions builds the action list once from
 * the loaded definitions, Reinitialize rebuilds it from the model's policies, PrepareForSave
 * writes the editor state back into the model, and Reset restores defaults. Each action's
 * IsEnabled change re-runs the prerequisite check that decides which actions may be selected. The
 * dialog commands share one window field, so only the most recently opened dialog is tracked and
 * closed.
 */
namespace AuthenticateProfileEditor.ViewModel
{
    using AuthenticateProfileEditor.Model;
    using AuthenticateProfileEditor.View;
    using BraneVio.Commands;
    using BraneVio.Controls;
    using BraneVio.Models;
    using Properties;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Xml;

    public class MFAPluginEditorViewModel : ViewModel.ViewModelBase
    {
        /// <summary>
        /// Policy model taken from the plugin model at construction; PolicyVersion reads and writes
        /// its Version and LoadActions adds to its Policies.
        /// </summary>
        private MFAPolicyModel policyModel = null;
        private MultyFactorAuthenticationPluginModel _model;
        /// <summary>
        /// Copied once in the constructor, so later changes to the definition list are not
        /// reflected here.
        /// </summary>
        private ObservableCollection<FactorDefinition> factorsDefinitions = null;
        private ObservableCollection<KeyValuePair<string, string>> actionsErrors = null;
        private ObservableCollection<KeyValuePair<string, string>> perPolicyActionsErrors = null;

        /// <summary>
        /// Action view models shown in the editor; each PolicyInstanceViewModel also receives this
        /// same collection when created.
        /// </summary>
        private ObservableCollection<PolicyInstanceViewModel> policyDecleration = null;

        /// <summary>
        /// The window object that will be displayed.
        /// </summary>
        private Window win = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="MFAPluginEditorViewModel" /> class.
        /// </summary>
        public MFAPluginEditorViewModel()
        {
            // PluginModel can later replace _model, but policyModel and factorsDefinitions stay
            // bound to the instance read here.
            _model = MultyFactorAuthenticationPluginModel.Instance;
            policyModel = _model.MFAModel;

            factorsDefinitions = new ObservableCollection<FactorDefinition>(_model.Policy.PolicyDefinitions.Factors);
            this.PolicyDecleration = new ObservableCollection<PolicyInstanceViewModel>();
            this.PerPolicyActionsErrors = new ObservableCollection<KeyValuePair<string, string>>();

            // Only factor definitions flagged as PTD, soft-BT or smart card get a shared
            // declaration view model; other factors have none.
            allFactors = new List<FactorDeclarationViewModel>();
            foreach (FactorDefinition factorDef in MultyFactorAuthenticationPluginModel.Instance.Policy.PolicyDefinitions.Factors)
            {
                if (factorDef.isPTD || factorDef.isSoftBT || factorDef.isSmartCard)
                {
                    allFactors.Add(new FactorDeclarationViewModel(factorDef, null));
                }
            }

            // Resets the shared static change flag to false once setup is done.
            MultyFactorAuthenticationPluginModel.IsProfileChanged = false;
            // Must follow the allFactors loop, since FactorsInitialization only touches the view
            // models already in that list.
            FactorsInitialization();
        }

        /// <summary>
        /// Gets or sets policy version number.
        /// </summary>
        private int PolicyVersion
        {
            get
            {
                return policyModel.Version;
            }
            set
            {
                policyModel.Version = value;
                // The display string depends on the version, so bindings to it are told to
                // refresh.
                OnPropertyChanged("PolicyVersionString");
            }
        }

        public string PolicyVersionString

        {
            get
            {
                return string.Format(Properties.Resources.PolicyVersion_, PolicyVersion);
            }
        }

        public MultyFactorAuthenticationPluginModel PluginModel
        {
            get
            {
                return _model;
            }

            set
            {
                _model = value;
            }
        }

        /// <summary>
        /// Gets or sets the temp policy version.
        /// </summary>
        public int TempPolicyVersion { get; set; }

        public string SelectedCertificateName
        {
            get
            {
                // Picks the display name in order: friendly name if nonempty, then the subject
                // display, then the resource text used when no certificate is set.
                if (SigningCertificate != null)
                {
                    if (string.IsNullOrEmpty(SigningCertificate.FriendlyName))
                    {
                        return SigningCertificate.SubjectDisplay;
                    }
                    else
                    {
                        return SigningCertificate.FriendlyName;
                    }
                }

                return Properties.Resources.NoSigningCertificate;
            }
        }

        public ObservableCollection<FactorDefinition> FactorsDefinitions
        {
            get
            {
                return factorsDefinitions;
            }
        }

        public ObservableCollection<KeyValuePair<string, string>> ActionsErrors
        {
            get
            {
                return this.actionsErrors;
            }

            set
            {
                this.actionsErrors = value;
                OnPropertyChanged("ActionsErrors");
            }
        }

        public ObservableCollection<KeyValuePair<string, string>> PerPolicyActionsErrors
        {
            get
            {
                return this.perPolicyActionsErrors;
            }

            set
            {
                this.perPolicyActionsErrors = value;
                OnPropertyChanged("PerPolicyActionsErrors");
            }
        }

        public ObservableCollection<PolicyInstanceViewModel> PolicyDecleration
        {
            get
            {
                return policyDecleration;
            }

            set
            {
                policyDecleration = value;
                OnPropertyChanged("PolicyDecleration");
            }
        }

        public List<FactorDeclarationViewModel> allFactors
        {
            get;
            set;
        }

        /// <summary>
        /// Concatenates the chosen factors of every action that is not WAL. The result is a
        /// deferred Concat chain read when the caller enumerates it, and duplicates are kept, so a
        /// factor chosen by two actions appears twice.
        /// </summary>
        public IEnumerable<FactorDefinition> aggregateAllFactors()
        {
            IEnumerable<FactorDefinition> allChosenFactors = new List<FactorDefinition>();
            foreach (var action in PolicyDecleration)
            {
                if (action.IsNotWAL)
                {
                    allChosenFactors = allChosenFactors.Concat(action.allChosenFactors());
                }
            }

            return allChosenFactors;
        }

        /// <summary>
        /// Removes policies no longer declared, then pushes each enabled declaration's state into
        /// its policy model, copying the shared PIN, soft-BT and smart-card settings from
        /// allFactors. Disabled declarations are skipped entirely.
        /// </summary>
        public void PrepareForSave()
        {
            IEnumerable<FactorDefinition> allChosenFactors = aggregateAllFactors();

            // A policy is dropped when no declaration has its action's display name; ToList
            // snapshots the matches so the Policies collection is not modified while being
            // enumerated.
            foreach (var factorsForRemoval in _model.MFAModel.Policies.Where(policyModel => PolicyDecleration.All(pd => !pd.DisplayName.Equals(policyModel.ActionDef.DisplayName))).ToList())
            {
                _model.MFAModel.Policies.Remove(factorsForRemoval);
            }

            foreach (PolicyInstanceViewModel pivm in PolicyDecleration)
            {
                if (pivm.IsEnabled)
                {
                    // WAL actions receive the union of factors chosen by the other actions as
                    // their required set.
                    if (pivm.IsWAL)
                    {
                        pivm.AddRequiredSet(allChosenFactors);
                    }

                    pivm.PrepareforSave();
                    // Only the first PTD factor of the policy gets the shared PIN minimum length
                    // and uniqueness; the two FirstOrDefault calls return the same element.
                    IEnumerable<FactorModel> PinFactors = pivm.policyModel.Factors.Where(checkFactor => checkFactor.FactorDef.isPTD);
                    FactorDeclarationViewModel PTDFactor = this.allFactors.FirstOrDefault(checkPTD => checkPTD.IsPTD);
                    if (PinFactors.Any() && PTDFactor != null)
                    {
                        PinFactors.FirstOrDefault().PinMinLength = PTDFactor.factorModel.PinMinLength;
                        PinFactors.FirstOrDefault().PinMinUnique = PTDFactor.factorModel.PinMinUnique;
                    }

                    IEnumerable<FactorModel> PreferSoftBtFactors = pivm.policyModel.Factors.Where(checkFactor => checkFactor.FactorDef.isSoftBT);
                    FactorDeclarationViewModel PreferSoftBtFactor = this.allFactors.FirstOrDefault(checkPTD => checkPTD.IsSoftBT);
                    if (PreferSoftBtFactors.Any() && PreferSoftBtFactor != null)
                    {
                        PreferSoftBtFactors.FirstOrDefault().PreferSoftBt = PreferSoftBtFactor.factorModel.PreferSoftBt;
                    }

                    FactorModel SmartCardFactor = pivm.policyModel.Factors.FirstOrDefault(checkFactor => checkFactor.FactorDef.isSmartCard);
                    FactorDeclarationViewModel SmartCardDeclaration = this.allFactors.FirstOrDefault(checkSC => checkSC.IsSmartCard);
                    if (SmartCardFactor != null && SmartCardDeclaration != null)
                    {
                        SmartCardFactor.SmartCardParams = SmartCardDeclaration.factorModel.SmartCardParams;
                    }

                    // Policies are matched here by action Name against PolicyName, while the
                    // removal step above matched on DisplayName.
                    if (!_model.MFAModel.Policies.Any(containedPolicies => containedPolicies.ActionDef.Name.Equals(pivm.PolicyName)))
                    {
                        _model.MFAModel.Policies.Add(pivm.policyModel);
                    }
                }
            }
        }

        public void SetProfile(XmlDocument profile)
        {
            // Replaces the per-policy error list with the pairs returned by the model; the
            // declaration list itself is rebuilt separately by Reinitialize.
            this.PerPolicyActionsErrors = new ObservableCollection<KeyValuePair<string, string>>(_model.SetProfile(profile));
        }

        /// <summary>
        /// Loads Actions and its parameter types from the xml.
        /// </summary>
        public void LoadActions()
        {
            // Guarded by ActionsLoaded, so once the model reports actions as loaded, later calls
            // do nothing.
            if (!_model.ActionsLoaded)
            {
                _model.LoadActions();
                this.ActionsErrors = new ObservableCollection<KeyValuePair<string, string>>(_model.ActionErrors);
                foreach (ActionDefinition action in _model.Policy.PolicyDefinitions.Actions)
                {
                    // Each action definition gets a fresh policy model, initialized, registered in
                    // the MFA policy list and wrapped in a declaration whose IsEnabled changes are
                    // watched.
                    PolicyModel policyModel = new PolicyModel(action, true);
                    policyModel.ActionInitialization();
                    this.policyModel.Policies.Add(policyModel);

                    PolicyInstanceViewModel policyDeclarationEditor = new PolicyInstanceViewModel(PolicyDecleration, policyModel);
                    PolicyDecleration.Add(policyDeclarationEditor);
                    policyDeclarationEditor.PropertyChanged += actionEnabledPropertyChanged;
                }

                // Run after every action is added, because selectability of one action depends on
                // the enabled state of the others.
                setSelectableForActions();
            }
        }

        private void setSelectableForActions()
        {
            foreach (PolicyInstanceViewModel pd in this.PolicyDecleration)
            {
                // An action is selectable when it has no prerequisites, or when at least one
                // enabled action's name is among its prerequisites.
                bool isSelectable = (this.PolicyDecleration.Where(action => action.IsEnabled).Any(enabledAction => pd.PrerequisiteNames.Contains(enabledAction.PolicyName))
                     || !pd.PrerequisiteNames.Any());
                pd.IsActionSelectable = isSelectable;
                if (!isSelectable && pd.IsEnabled)
                {
                    // If the declaration raises PropertyChanged for IsEnabled,
                    // actionEnabledPropertyChanged re-enters this method, so a disable can
                    // cascade; for example, with C needing B and B needing A, disabling A disables
                    // B and then C.
                    pd.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Telemetry is truns on or off.
        /// </summary>
        public bool IsTelemetryEnabled
        {
            get { return _model.Telemetry; }
            set
            {
                _model.Telemetry = value;
                OnPropertyChanged("IsTelemetryEnabled");
            }
        }

        /// <summary>
        /// Gets the command that will show the Eula.
        /// </summary>
        public ICommand ShowEulaCommand
        {
            get
            {
                // A new RelayCommand is built on each get; any exception from creating or showing
                // the EULA dialog is caught and reported in a message box, with a fallback text
                // when the message is empty.
                return new RelayCommand(x =>
                {
                    try
                    {
                        new EulaView { DataContext = new EulaViewModel(EulaUri, Properties.Resources.Telemetry) }.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        string exMessage = !string.IsNullOrEmpty(ex.Message) ? ex.Message : Properties.Resources.UnknownError;
                        MessageBox.Show(string.Format(Properties.Resources.EulaFailed, exMessage), Properties.Resources.Telemetry, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                });
            }
        }

        /// <summary>
        /// Gets or sets the Eula URI.
        /// </summary>
        public Uri EulaUri { get; set; }

        /// <summary>
        /// Gets the command that will handle the certificate selection.
        /// </summary>
        public ICommand SelectCertificateCommand
        {
            get
            {
                return new RelayCommand(x =>
                {
                    // The new dialog replaces any still-active tracked window; the certificate is
                    // only taken when ShowDialog returns true.
                    CertificatesConsoleView cwin = new CertificatesConsoleView();

                    if (win != null && win.IsActive)
                    {
                        win.Close();
                    }

                    win = cwin;
                    bool? res = cwin.ShowDialog();
                    if (res.HasValue && res.Value)
                    {
                        this.SigningCertificate = cwin.SelectedCertificate;
                    }
                });
            }
        }

        /// <summary>
        /// Gets the command that will show the version edit view.
        /// </summary>
        public ICommand EditVersionCommand
        {
            get
            {
                return new RelayCommand(x =>
                {
                    // The dialog binds to this view model and edits TempPolicyVersion; after it
                    // closes, the temp value is written back, and a cancel through CloseWindow
                    // first resets the temp value so the write-back changes nothing.
                    TempPolicyVersion = PolicyVersion;
                    VersionEditView windowEdit = new VersionEditView { DataContext = this, Width = 340, Height = 165, Title = Properties.Resources.PolicyVersion, MaxWidth = 345, MaxHeight = 170 };

                    if (win != null && win.IsActive)
                    {
                        win.Close();
                    }

                    win = windowEdit;
                    win.ShowDialog();

                    PolicyVersion = TempPolicyVersion;
                });
            }
        }

        public CustomX509Certificate2 SigningCertificate
        {
            get
            {
                return _model.SigningCertificate;
            }
            set
            {
                // A null value is ignored by the model, but both notifications still fire; Reset
                // clears the certificate by writing the model directly.
                if (value != null)
                {
                    _model.SigningCertificate = value;
                }

                OnPropertyChanged("SigningCertificate");
                OnPropertyChanged("SelectedCertificateName");
            }
        }

        /// <summary>
        /// Gets the command that will close the certificate selection window.
        /// </summary>
        public ICommand CloseWindow
        {
            get
            {
                return new RelayCommand(
                    x =>
                    {
                        string par = x as string;
                        // Only the parameter "cancel", compared case-insensitively, discards the
                        // edited version.
                        if (par != null && par.Equals("cancel", StringComparison.CurrentCultureIgnoreCase))
                        {
                            TempPolicyVersion = PolicyVersion;
                        }

                        win.Close();
                        win = null;
                    },
                    c => win != null);
            }
        }

        public void Reinitialize()
        {
            // Runs synchronously on the UI dispatcher because the bound ObservableCollection is
            // cleared and refilled here.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                this.PolicyDecleration.Clear();

                foreach (PolicyModel pModel in _model.MFAModel.Policies)
                {
                    // Marks whether the policy's action is one of the loaded definitions; Reset
                    // later removes every policy and declaration not marked this way.
                    pModel.IsOriginalAction = this._model.Policy.PolicyDefinitions.Actions.Any(pm => pm.Equals(pModel.ActionDef));
                    PolicyInstanceViewModel pivm = new PolicyInstanceViewModel(PolicyDecleration, pModel);

                    pivm.PropertyChanged += actionEnabledPropertyChanged;
                    PolicyDecleration.Add(pivm);
                    pivm.Reinitialize();
                }

                // Requires at least one policy in the model, since Last() needs a nonempty
                // collection.
                PolicyDecleration.Last().refreshLastActionProperty();
                foreach (FactorDeclarationViewModel facvm in this.allFactors)
                {
                    if (facvm.IsPTD)
                    {
                        // PIN settings come from the profile's PTD declaration when present,
                        // otherwise from the defaults of the first factor definition in the list.
                        FactorDeclaration ptd = _model.Policy.FactorDeclarations.FirstOrDefault(checkPTD => checkPTD.Definition.isPTD);
                        if (ptd != null)
                        {
                            facvm.PinMinLength = ptd.PinMinLengthValue;
                            facvm.PinMinUnique = ptd.PinMinUniqueValue;
                        }
                        else
                        {
                            facvm.PinMinLength = _model.Policy.PolicyDefinitions.Factors.FirstOrDefault().PinMinLengthDefaultValue;
                            facvm.PinMinUnique = _model.Policy.PolicyDefinitions.Factors.FirstOrDefault().PinMinUniqueDefaultValue;
                        }
                    }

                    if (facvm.IsSoftBT)
                    {
                        // The soft-BT preference likewise falls back to the first factor
                        // definition's default when the profile has no soft-BT declaration.
                        FactorDeclaration preferSoftBt = _model.Policy.FactorDeclarations.FirstOrDefault(checkPreferSoftBT => checkPreferSoftBT.Definition.isSoftBT);
                        if (preferSoftBt != null)
                        {
                            facvm.factorModel.PreferSoftBt.Value = preferSoftBt.PreferSoftBt.Value;
                        }
                        else
                        {
                            facvm.factorModel.PreferSoftBt.Value = _model.Policy.PolicyDefinitions.Factors.FirstOrDefault().PreferSoftBt.Default;
                        }
                    }

                    if (facvm.IsSmartCard)
                    {
                        FactorDeclaration smartCard = _model.Policy.FactorDeclarations.FirstOrDefault(checkSmartCard => checkSmartCard.Definition.isSmartCard);
                        if (smartCard != null)
                        {
                            // The smart-card view model gets a new FactorModel, built from the
                            // profile's declaration if one exists or from its own definition
                            // otherwise.
                            facvm.factorModel = new FactorModel(smartCard);
                        }
                        else
                        {
                            FactorModel sci = new FactorModel(facvm.factorModel.FactorDef, null);
                            facvm.factorModel = sci;
                        }
                    }
                }

                // Selectability is recomputed once all declarations and factor settings are
                // rebuilt.
                setSelectableForActions();
            });
        }

        /// <summary>
        /// Every shared factor view model receives defaults taken from the first factor definition
        /// in the list, whatever its own kind. Replay becomes true only when that default string is
        /// exactly "true", case-sensitively.
        /// </summary>
        private void FactorsInitialization()
        {
            foreach (FactorDeclarationViewModel factor in allFactors)
            {
                factor.PinMinLength = _model.Policy.PolicyDefinitions.Factors.FirstOrDefault().PinMinLengthDefaultValue;
                factor.PinMinUnique = _model.Policy.PolicyDefinitions.Factors.FirstOrDefault().PinMinUniqueDefaultValue;
                factor.factorModel.PreferSoftBt.Value = _model.Policy.PolicyDefinitions.Factors.FirstOrDefault().PreferSoftBt.Default;
                factor.SmartCardCertificates.Clear();
                factor.SmartCardOids = _model.Policy.PolicyDefinitions.Factors.FirstOrDefault().SmartCardParameters.SmartCardOids.Default;
                factor.SmartCardReaderName = _model.Policy.PolicyDefinitions.Factors.FirstOrDefault().SmartCardParameters.SmartCardReaderName.Default;
                factor.SmartCardReplay = _model.Policy.PolicyDefinitions.Factors.FirstOrDefault().SmartCardParameters.SmartCardReplay.Default == "true";
            }
        }

        /// <summary>
        /// Only IsEnabled changes from action declarations trigger the prerequisite check; other
        /// property changes are ignored.
        /// </summary>
        private void actionEnabledPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "IsEnabled" && sender is PolicyInstanceViewModel)
            {
                this.setSelectableForActions();
            }
        }

        internal void Reset()
        {
            // File time counts 100-nanosecond ticks, and 600000000 ticks are 60 seconds, so the
            // version is whole minutes of UTC file time; opening the editor one minute later
            // yields a value larger by 1.
            this.PolicyVersion = Convert.ToInt32(DateTime.Now.ToFileTimeUtc() / 600000000L);
            this._model.SigningCertificate = null;
            this.OnPropertyChanged("SigningCertificate");
            this.OnPropertyChanged("SelectedCertificateName");
            // Declarations and policies not from the loaded definitions are removed; each ToList
            // snapshots the matches so the collections can be modified during the loop.
            foreach (PolicyInstanceViewModel pd in this.PolicyDecleration.Where(pd => !pd.policyModel.IsOriginalAction).ToList())
            {
                this.PolicyDecleration.Remove(pd);
            }

            foreach (PolicyModel pd in this._model.MFAModel.Policies.Where(pd => !pd.IsOriginalAction).ToList())
            {
                this._model.MFAModel.Policies.Remove(pd);
            }

            // The remaining original actions are reset and left disabled.
            foreach (PolicyInstanceViewModel pivm in this.PolicyDecleration)
            {
                pivm.Reset();
                pivm.IsEnabled = false;
            }

            foreach (FactorDeclaration fd in this._model.Policy.FactorDeclarations)
            {
                foreach (ParameterInstance param in fd.Params)
                {
                    // Each parameter is reset to the default of the same-named parameter of the
                    // factor definition with a matching DeclarationName; a parameter with no such
                    // definition keeps its value.
                    ParameterDefinition prd = this._model.Policy.PolicyDefinitions.Factors.FirstOrDefault(factorDef => factorDef.DeclarationName == fd.Definition.DeclarationName).Parameters.FirstOrDefault(pm => pm.Name == param.Name);

                    if (prd != null)
                    {
                        param.Value = prd.Default;
                    }
                }

                // PIN, soft-BT and smart-card values of the declaration, including its reader,
                // OIDs, replay and frequency, go back to their definition defaults, and selected
                // certificates are cleared.
                fd.PinMinLength.Value = fd.Definition.PinMinLength.Default;
                fd.PinMinUnique.Value = fd.Definition.PinMinUnique.Default;
                fd.PreferSoftBt.Value = fd.Definition.PreferSoftBt.Default;
                fd.SmartCardParameterInstances.SmartCardCertificates.Clear();
                fd.SmartCardParameterInstances.SmartCardOids.Value = fd.Definition.SmartCardParameters.SmartCardOids.Default;
                fd.SmartCardParameterInstances.SmartCardReaderName.Value = fd.Definition.SmartCardParameters.SmartCardReaderName.Default;
                fd.SmartCardParameterInstances.SmartCardReplay.Value = fd.Definition.SmartCardParameters.SmartCardReplay.Default;
                fd.SmartCardParameterInstances.SmartCardClrFrequency.Value = fd.Definition.SmartCardParameters.SmartCardClrFrequency.Default;
            }

            this.PerPolicyActionsErrors.Clear();
            // Notifies the collections, certificate and version; the version string itself was
            // already refreshed by the PolicyVersion setter.
            this.RaiseOnPropertyChanged();

            // Runs last so the shared factor view models also return to their defaults after the
            // declarations are reset.
            this.FactorsInitialization();
        }

        /// <summary>
        /// Raises change notifications for the main bound properties without changing any value.
        /// </summary>
        internal void RaiseOnPropertyChanged()
        {
            OnPropertyChanged("PolicyDecleration");
            OnPropertyChanged("FactorsDefinitions");
            OnPropertyChanged("SigningCertificate");
            OnPropertyChanged("PolicyVersion");
        }
    }
}
