/*
 * Wraps one PolicyModel (an authentication action) for editing in WPF, exposing its certificate
 * and action parameters through working copies (certParams, actionParams) that are copied back to
 * the model only when the settings dialog's CloseWindowCommand runs. Factor sets in aSets hold
 * per-factor enable toggles, and PrepareforSave turns the enabled ones into FactorModel entries on
 * the policy. Validation events from bound controls feed HasNoErrors, while parameter errors feed
 * allSettingsAreClear, which gates the dialog's completion command. Every instance shares the same
 * sibling collection, used for unique-name rules, new-name numbering, last-item detection and
 * deletion. Commands that change the profile set
 * MultyFactorAuthenticationPluginModel.IsProfileChanged.
 */
using BraneVio.Commands;
using BraneVio.Controls;
using AuthenticateProfileEditor.Model;
using AuthenticateProfileEditor.Properties;
using AuthenticateProfileEditor.View;
using AuthenticateProfileEditor.View.Behaviors;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AuthenticateProfileEditor.ViewModel
{
    public class PolicyInstanceViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Sibling collection shared by all action view models; this instance is, or after
        /// AddActionCommand's completion becomes, one of its elements.
        /// </summary>
        private ObservableCollection<PolicyInstanceViewModel> _policyContainer;
        /// <summary>
        /// Controls currently reporting a validation error, each stored at most once; HasNoErrors
        /// counts them only while ActionCertificateManagement is on.
        /// </summary>
        private List<object> errorSenders = new List<object>();
        /// <summary>
        /// Name typed in the settings dialog; it reaches DisplayName only when CloseWindowCommand
        /// runs, so closing the dialog another way leaves the display name unchanged.
        /// </summary>
        private string temporaryDisplayName;
        private ObservableCollection<ActionParameterViewModel> _actionParameters;
        /// <summary>
        /// Driven only by onDisplayNameValidationError; the last event received decides its value.
        /// </summary>
        private bool isDisplayNameValid = true;
        private bool isActionSelectable = true;
        /// <summary>
        /// Settings dialog currently open for this action, or null when none is open;
        /// CloseWindowCommand can execute only while it is set.
        /// </summary>
        private Window win;
        private ObservableCollection<FactorSetViewModel> asets;
        /// <summary>
        /// Backing flag set by CheckSetsForSubsets whenever the factor sets or their toggles
        /// change.
        /// </summary>
        private bool factorsContainedinOneAnother;
        // Indicates if all parameters (if needed exist for the action).
        bool allSettingsAreClear = true;
        #endregion

        #region properties
        /// <summary>
        /// Assigned only in the constructor, so every getter below reads the same model object for
        /// the life of this instance.
        /// </summary>
        public PolicyModel policyModel { get; private set; }

        /// <summary>
        /// IsNotOriginalAction is derived from this value.
        /// </summary>
        public bool IsOriginalAction { get { return policyModel.IsOriginalAction; } set { policyModel.IsOriginalAction = value; OnPropertyChanged("IsOriginalAction"); } }
        public bool IsNotOriginalAction { get { return !IsOriginalAction; } }
        public bool IsNotWAL { get { return !policyModel.IsWAL; } }
        public bool IsWAL { get { return policyModel.IsWAL; } }
        public bool IsNotVPN { get { return !policyModel.IsVPN; } }
        public bool IsVPN { get { return policyModel.IsVPN; } }
        public bool IsOsLogin { get { return policyModel.IsOsLogin; } }
        
        // Certififcate parameters
        public CertificateParameters certParams { get; set; }
       
        // Action parameters
        public ActionParameters actionParams { get; set; }
        
        /// <summary>
        /// The setter also raises HasNoErrors, because HasNoErrors ignores errorSenders while this
        /// flag is false, and both rule properties, because their getters read this flag and must
        /// be rebuilt.
        /// </summary>
        public bool ActionCertificateManagement
        {
            get
            {
                return certParams.ActionCertificateManagement;
            }
            set
            {
               certParams.ActionCertificateManagement = value;
                OnPropertyChanged("ActionCertificateManagement");
                OnPropertyChanged("HasNoErrors");
                OnPropertyChanged("CertificateTemplateNameValidationRule");
                OnPropertyChanged("CertificateWebServerValidationRule");
                
            }
        }
        
        /// <summary>
        /// Pass-through to the working copy certParams, not to the model; the model sees the value
        /// only after CloseWindowCommand copies certParams back.
        /// </summary>
        public string TemplateCertificateName
        {
            get
            {
                return certParams.TemplateCertificateName;
            }
            set
            {
                certParams.TemplateCertificateName = value;
                OnPropertyChanged("TemplateCertificateName");
            }
        }
        
        public short AuthenticateCacheTimeValue
        {
            get
            {
                return certParams.AuthenticateCacheTimeValue;
            }
            set
            {
                certParams.AuthenticateCacheTimeValue = value;
                OnPropertyChanged("AuthenticateCacheTimeValue");
            }
        }
        
        public string CAurlValue
        {
            get
            {
                return certParams.CAurlValue;
            }
            set
            {
                certParams.CAurlValue = value;
                OnPropertyChanged("CAurlValue");
            }
        }
        
        public string CertificateWebServerValue
        {
            get
            {
                return certParams.CertificateWebServerValue;
            }
            set
            {
                certParams.CertificateWebServerValue = value;
                OnPropertyChanged("CertificateWebServerValue");
            }
        }
        
        /// <summary>
        /// Inverted view of the stored flag: setting true stores AttendedCertificateValue = false,
        /// and the reverse.
        /// </summary>
        public bool UnattendedCertificateValue
        {
            get
            {
                return !certParams.AttendedCertificateValue;
            }
            set
            {
                certParams.AttendedCertificateValue = !value;
                OnPropertyChanged("UnattendedCertificateValue");
            }
        }
        /// <summary>
        /// Both validation rule properties are raised because each getter reads this flag when
        /// building its rule.
        /// </summary>
        public bool AuthenticateManagesCertificatesValue
        {
            get
            {
                return certParams.AuthenticateManagesCertificates;
            }
            set
            {
                certParams.AuthenticateManagesCertificates = value;
                OnPropertyChanged("AuthenticateManagesCertificatesValue");
                OnPropertyChanged("CertificateTemplateNameValidationRule");
                OnPropertyChanged("CertificateWebServerValidationRule");
            }
        }

        /// <summary>
        /// Implements the OnValidationError delegate, handling all the controls that have validation rules, if the error is found at least once (even if the error remains unhandled) the 
        /// error is found and the value HasNoErrors is set to false.
        /// if the error was handled but the control is still on error status (and has UpdateSourceExceptionFilter defined) it will still cause a settings error, however if the error
        /// was caught and the Action error was remidied the only thing that result will mean that HasNoErrors can toggle in value.
        /// </summary>
        /// <param name="sender">sender from Action</param>
        /// <param name="e">event argumnents</param>
        private void onValidationError(object sender, ValidationErrorEventArgs e)
        {
            // Added events record the sender once, even if the same control reports Added
            // repeatedly; any other action removes it. Example: two Added events from one control
            // followed by one Removed leave the list empty.
            if (e.Action == ValidationErrorEventAction.Added)
            {
                if (!errorSenders.Contains(sender))
                    errorSenders.Add(sender);
            }
            else
                errorSenders.Remove(sender);
            
            OnPropertyChanged("HasNoErrors");
        }

        /// <summary>
        /// Exposes the private handler as a delegate value that can be attached to validation-error
        /// events.
        /// </summary>
        public EventHandler<ValidationErrorEventArgs> OnValidationError { get { return onValidationError; } }

        /// <summary>
        /// Implements the OnValidationError delegate, handles displayName validation error and calls HasNoErrors.
        /// </summary>
        /// <param name="sender">sender from Action</param>
        /// <param name="e">event argumnents</param>
        private void onDisplayNameValidationError(object sender, ValidationErrorEventArgs e)
        {
            // Tracks a single flag rather than senders, so the most recent Added or Removed event
            // wins.
            if (e.Action == ValidationErrorEventAction.Added)
            {
                isDisplayNameValid = false;
            }
            else
            {
                isDisplayNameValid = true;
            }
            OnPropertyChanged("HasNoErrors");

        }

        public EventHandler<ValidationErrorEventArgs> OnDisplayNameValidationError { get { return onDisplayNameValidationError; } }
        /// <summary>
        /// Example: display name valid, certificate management off, three control errors gives
        /// true; the same state with management on gives false.
        /// </summary>
        public bool HasNoErrors { get { return isDisplayNameValid && (!ActionCertificateManagement || errorSenders.Count == 0); } }
        
        //We need it in order to limit action window.
        public string TemporaryDisplayName
        {
            get
            {
                return this.temporaryDisplayName;
            }
            set
            {
                this.temporaryDisplayName = value;
                OnPropertyChanged("TemporaryDisplayName");
            }
        }

        /// <summary>
        /// Reads and writes the working copy actionParams, committed to the model only on
        /// CloseWindowCommand.
        /// </summary>
        public bool OSPasswordBlock
        {
            get
            {
                return actionParams.OSPasswordBlock;
            }
            set
            {
                actionParams.OSPasswordBlock = value;
                OnPropertyChanged("OSPasswordBlock");
            }
        }
        public string WALTimeTolerance
        {
            get
            {
                return actionParams.WALTimeTolerance;
            }
            set
            {
                actionParams.WALTimeTolerance = value;
                OnPropertyChanged("WALTimeTolerance");
            }
        }
       
        /// <summary>
        /// Recomputed on every read from the plugin singleton's definitions, dropping any name
        /// listed in this action's BlockedFactors; each call returns a new list.
        /// </summary>
        public List<FactorDefinition> allFactors
        {
            get
            {
                return MultyFactorAuthenticationPluginModel.Instance.Policy.PolicyDefinitions.Factors.Where(fd => !this.policyModel.ActionDef.BlockedFactors.Contains(fd.Name)).ToList();
            }
        }

        /// <summary>
        /// Function that returns all the chosen factors in one List.
        /// </summary>
        /// <returns>List of FactorDefinition objects which represent all the chosen factors.</returns>
        public List<FactorDefinition> allChosenFactors()
        {
            // Factors enabled in several sets appear once, deduplicated by DeclarationName,
            // keeping the first set's definition.
            List<FactorDefinition> allChosenFactorsCollection = new List<FactorDefinition>();

            foreach (FactorSetViewModel factorSet in this.aSets)
            {
                foreach (FactorPairViewModel chosenFactor in factorSet.FactorsSet.Where(fact => fact.IsEnable))
                {
                    if (allChosenFactorsCollection.All(factor => factor.DeclarationName != chosenFactor.DeclarationName))
                        allChosenFactorsCollection.Add(chosenFactor.FactorDefinition);
                }
            }

            return allChosenFactorsCollection;
        }

        public bool silenceWarnings { get; set; }

        /// <summary>
        /// If set to false it mean that this action should be grayed out.
        /// </summary>
        public bool IsActionSelectable
        {
            get
            {
               return this.isActionSelectable;
            }
            set
            {
                this.isActionSelectable = value;
                OnPropertyChanged("IsActionSelectable");
            }
        }
             
        // MFA Class properties 
        public bool ShowFactors
        {
            // Inverse of the definition's HideFactors flag; read-only, so no change notification
            // is raised.
            get
            {
                return !this.policyModel.ActionDef.HideFactors;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return policyModel.IsEnabled;
            }
            set
            {
                // ActionSettingsError is raised because its getter starts with IsEnabled. The
                // constructor also calls this setter for non-original actions, so constructing one
                // marks the profile as changed.
                policyModel.IsEnabled = value;
                OnPropertyChanged("IsEnabled");
                OnPropertyChanged("ActionSettingsError");

                MultyFactorAuthenticationPluginModel.IsProfileChanged = true;
            }
        }

        public string PolicyId{ get { return policyModel.ActionDef.Id; }}
        public string PolicyName { get { return policyModel.ActionDef.Name; } }
        public string PolicyDescription { get { return policyModel.ActionDef.Description; } set { policyModel.ActionDef.Description = value; } }
        public string PolicyEnableTitle { get { return Resources.EnableAction; } }
        public string RelationDescription
        {
            get
            {
                return string.Format(Resources.RelationDescription, policyModel.ActionDef.DisplayName);
            }
        }

        /// <summary>
        /// Filled lazily on the first read while the collection is empty, with one parameter view
        /// model per definition parameter, each given the shared collection. If the definition has
        /// no parameters, the check simply repeats on every read.
        /// </summary>
        public ObservableCollection<ActionParameterViewModel> ActionParameters
        {
            get
            {
                if (!this._actionParameters.Any())
                {
                    foreach (var parameter in this.policyModel.ActionDef.Parameters)
                    {                        
                        this._actionParameters.Add(new ActionParameterViewModel(parameter, this._actionParameters));
                    }
                }
                return this._actionParameters;
            }
        }

        public string FactorsDescription
        {
            get
            {
                // The fallback text is formatted with the raw ActionDef.DisplayName, not with the
                // Name fallback that the DisplayName property uses.
                return string.IsNullOrEmpty(policyModel.ActionDef.FactorsDescription) ?
                    string.Format(Resources.NewActionFactorsDescription, policyModel.ActionDef.DisplayName) : policyModel.ActionDef.FactorsDescription;
            }
        }

        public string DisplayName
        {
            get
            {
                // Falls back to the definition's Name when DisplayName is null or empty.
                return !string.IsNullOrEmpty(policyModel.ActionDef.DisplayName) ? policyModel.ActionDef.DisplayName : policyModel.ActionDef.Name;
            }
            set
            {
                policyModel.ActionDef.DisplayName = value;
                OnPropertyChanged("DisplayName");
                OnPropertyChanged("PolicyEnableTitle");
                OnPropertyChanged("FactorsDescription");
            }
        }

        public List<string> PrerequisiteNames
        {
            get
            {
                return policyModel.ActionDef.Prerequisites.Actions;
            }
        }

        /// <summary>
        /// Builds a new rule on every read: a BooleanValueRule OR'ed with an AndRule of non-empty
        /// and no-spaces checks. Example: both management flags true gives the boolean rule Value
        /// false; any other combination gives Value true.
        /// </summary>
        public ValidationRule CertificateTemplateNameValidationRule
        {
            get
            {
                
                BooleanValueRule notManagedRule = new BooleanValueRule();
                  notManagedRule.Value = (this.AuthenticateManagesCertificatesValue && this.ActionCertificateManagement) == false ;
                
                AndRule stringandnospacesRule= new AndRule();
                stringandnospacesRule.First= new View.Behaviors.NonEmptyStringRule();
                stringandnospacesRule.Second= new View.Behaviors.NoSpacesRule();
                
               

                OrRule resultingRule= new OrRule();
                resultingRule.First=notManagedRule;
                resultingRule.Second=stringandnospacesRule;
                return resultingRule;
            }
            // Assignments are discarded; the getter always builds a fresh rule from the current
            // flags.
            set
            {
            }
        }
        
        
        public ValidationRule TemporaryDisplayNameValidationRule
        {
            get
            {
                // Any action name shouldn't have the same name as  ANOTHER action name (excluding my name).
                var otherActionNames = this._policyContainer.Where(p => p.PolicyName != this.PolicyName).Select(p => p.PolicyName);
                // Any action displayname shouldn't have the same name as ANOTHER action displayname (excluding my current name).
                var otherActionDisplayNames = this._policyContainer.Where(p => p.DisplayName != this.DisplayName).Select(p => p.DisplayName);
                
                //Rules
                UniqueStringRule rule = new UniqueStringRule() { Strings = otherActionNames.Concat(otherActionDisplayNames), ErrorMessage = "Action name needs to be unique" };
                var AndRule1 = new StringSizeRule(33, Resources.ActionNameLengthLimit);
                var AndRule2 = new NonEmptyStringRule();
                AndRule lengthAndEmptyRule = new AndRule() { First = AndRule1, Second = AndRule2 };
                //Result Rule
                return new AndRule() { First = lengthAndEmptyRule, Second = rule };
            }
            set
            {
            }
        }
        
        public ValidationRule CertificateWebServerValidationRule
        {
            get
            {
                BooleanValueRule notManagedRule = new BooleanValueRule();
                // Unlike the template rule, this depends only on
                // AuthenticateManagesCertificatesValue: the value is true whenever that flag is
                // false, whatever ActionCertificateManagement is.
                notManagedRule.Value = (this.AuthenticateManagesCertificatesValue) == false;

                
                OrRule orRule = new OrRule();
                orRule.First = notManagedRule;
                orRule.Second = new WebURIValueRule();
                
                return orRule;
            }
            set
            {
            }            
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Order matters here: the factor-set collection and one empty set must exist before the
        /// subset check is wired up, and the working copies are taken only after the VPN override
        /// has been written to the model.
        /// </summary>
        public PolicyInstanceViewModel(ObservableCollection<PolicyInstanceViewModel> pivmContainer, PolicyModel policyModel, int actionIndex = 1)
        {
            this._policyContainer = pivmContainer;
            this.policyModel = policyModel;
            this.silenceWarnings = false;
            this._actionParameters = new ObservableCollection<ActionParameterViewModel>();
            // The backing field is still null for a new instance, so this branch always runs here,
            // and AddSetCommand then adds one empty set, which also sets IsProfileChanged.
            if (aSets == null)
            {
                aSets = new ObservableCollection<FactorSetViewModel>();
            }
            if (aSets.Count == 0)
            {
                this.AddSetCommand.Execute(null);
            }
            // Subscribed after the first set is added, so that initial add does not run the subset
            // check; the flag is then set to false explicitly.
            aSets.CollectionChanged += CheckaSetsForSubsets;
            FactorsContainedInOneAnother = false;
            // Subscribed through the type name, so the event is static: every constructed view
            // model recomputes allSettingsAreClear whenever any parameter raises ErrorCheck.
            ActionParameterViewModel.ErrorCheck += this.ActionSettingsErrorChanged;

            // VPN actions force AuthenticateManagesCertificates on in the model before the working
            // copy is taken, so the copy inherits the value.
            if (policyModel.IsVPN)
                this.policyModel.certParams.AuthenticateManagesCertificates = true;
            // Working copy; dialog edits go here until CloseWindowCommand copies it back as a new
            // object.
            this.certParams = new CertificateParameters(this.policyModel.certParams);
            this.TemporaryDisplayName = DisplayName;

            this.actionParams = new ActionParameters(this.policyModel.actionParams);

            // Actions that are not original are switched on as soon as they are constructed.
            if (IsOriginalAction == false)
                IsEnabled = true;

           

        }

        /// <summary>
        /// Adapts collection-change notifications to the property-changed handler so that adding,
        /// removing or clearing sets reruns the subset check.
        /// </summary>
        private void CheckaSetsForSubsets(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.CheckSetsForSubsets(this, null);
        }


        private void CheckSetsForSubsets(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            // For each set x, y ranges over all sets, x itself included, counting those for which
            // x.IsContained(y) holds; the flag turns on when some count exceeds one and there are
            // at least two sets. With a single set it is always false.
            if (!aSets.All(x => aSets.Count(y => x.IsContained(y)) <= 1) && aSets.Count > 1)
            {
                this.FactorsContainedInOneAnother = true;
            }
            else
            {
                this.FactorsContainedInOneAnother = false;
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Assigned when a settings dialog opens and cleared to null when it closes; the setter
        /// raises IsLastAction.
        /// </summary>
        private Window Win
        {
            get
            {
                return this.win;
            }
            set
            {
                this.win = value;
                OnPropertyChanged("IsLastAction");
            }
        }
        /// <summary>
        /// Consults only allSettingsAreClear, which the static ErrorCheck event keeps updated. When
        /// it is false, each erroring parameter's Error is appended on its own line to a warning,
        /// which is shown before the method returns true.
        /// </summary>
        public bool PolicyDefinitionHasErrors()
        {
            if (this.allSettingsAreClear == false)
            {
                var errorParameters = this.ActionParameters.Where(actionParam => actionParam.HasError);
                string errorstring = Resources.EditActionParametersError;

                foreach (var actionParam in errorParameters)
                    errorstring += "\n" + actionParam.Error;
                
                MessageBoxView.Warn(Resources.Title, Resources.CustomeCombinationErrorTitle, errorstring, false);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the sets from the model's FactorSets. Each instance name is matched to a
        /// FactorModel and then to a factor pair by definition name; instances with no match are
        /// skipped, and SingleOrDefault throws if a name matches more than once. Clearing and
        /// adding raise CollectionChanged, so the subset check reruns.
        /// </summary>
        public void Reinitialize()
        {
            if (aSets == null)
            {
                aSets = new ObservableCollection<FactorSetViewModel>();
            }
            aSets.Clear();
            foreach (var factorSetModel in policyModel.FactorSets)
            {
                FactorSetViewModel fsvm = new FactorSetViewModel(this.aSets, this.allFactors);
                
                foreach (FactorInstance instance in factorSetModel.Instances)
                {
                    FactorModel fm = policyModel.Factors.SingleOrDefault(x => x.Name == instance.Name);
                    if (fm != null)
                    {
                        FactorPairViewModel fvm = fsvm.FactorsSet.SingleOrDefault(x => x.FactorDefinition.Name == fm.FactorDef.Name);
                        if (fvm != null)
                        {
                            fvm.IsEnable = true;
                        }
                    }
                }
                foreach (FactorPairViewModel item in fsvm.FactorsSet)
                {
                    // Subscribed so that toggling any factor reruns the subset check.
                    item.PropertyChanged += CheckSetsForSubsets;
                }
                aSets.Add(fsvm);
            }
            // Ensures at least one editable set exists when the model stored none.
            if (!aSets.Any())
            {
                AddSetCommand.Execute(null);
            }
        }

        public void ActionSettingsErrorChanged()
        {
            // Reading ActionParameters may first populate the collection lazily.
            this.allSettingsAreClear = this.ActionParameters.All(actionParam => !actionParam.HasError);
        }

        /// <summary>
        /// Clears the model's factors and the sets, adds one empty set, restores each parameter's
        /// default value, reinitializes the model, then refreshes IsLastAction and the subset flag.
        /// The certificate and action working copies are not touched.
        /// </summary>
        internal void Reset()
        {
            policyModel.Factors.Clear();
            this.aSets.Clear();
            this.AddSetCommand.Execute(null);
            foreach(var action in this.ActionParameters)
            {
                action.ParameterValue = action.ParameterDefinition.DefaultValue;
            }
            this.policyModel.ActionInitialization();
            this.refreshLastActionProperty();
            this.CheckSetsForSubsets(this, null);
        }

        public string EditButtonAutomationID { get { return "EditFactorIn" + DisplayName; } }

        /// <summary>
        /// Only sets with at least one enabled factor go into FactorsCustomRelation. Factors are
        /// then rebuilt with one FactorModel per definition name: a factor enabled in two sets is
        /// added from the first, then replaced by the second, so the later set wins.
        /// </summary>
        public void PrepareforSave()
        {
            policyModel.Factors.Clear();
            policyModel.FactorsCustomRelation = new ObservableCollection<FactorSetViewModel>(aSets.Where(factorSet => factorSet.FactorsSet.Any(factor => factor.IsEnable)));
            List<FactorPairViewModel> chosenFactors = aSets.SelectMany(sublist => sublist.FactorsSet).Where(factor => factor.IsEnable).ToList();

            // For custom actions the stored Name follows the display name.
            if (this.IsOriginalAction == false)
                policyModel.ActionDef.Name = DisplayName;

            foreach (FactorPairViewModel factor in chosenFactors)
            {
                FactorModel tempModel = policyModel.Factors.FirstOrDefault(f => f.FactorDef.Name == factor.GenerateFactorModel().FactorDef.Name);
                if (tempModel != null)
                    policyModel.Factors.Remove(tempModel);
                FactorModel createdFactorModel = factor.GenerateFactorModel();
                policyModel.Factors.Add(createdFactorModel);
            }
        }

        /// <summary>
        /// The setter notifies bindings; the CollectionChanged subscription is made in the
        /// constructor on the collection existing at that time.
        /// </summary>
        public ObservableCollection<FactorSetViewModel> aSets
        {
            get
            {
                return asets;
            }
            set
            {
                asets = value;
                OnPropertyChanged("aSets");
            }
        }

        /// <summary>
        /// Joins each set's ToString with " or", a newline and two tabs. Example: sets rendering as
        /// X and Y give "X or\n\t\tY"; no sets give an empty string.
        /// </summary>
        public string FactorsCustomRelation
        {
            get
            {
                string displayedString = string.Empty;
                foreach (FactorSetViewModel factorSet in aSets)
                {
                    displayedString += displayedString == string.Empty ? string.Empty : " or\n\t\t";
                    displayedString += string.Format("{0}", factorSet.ToString());
                }
                return displayedString;
            }
        }

        public bool FactorsContainedInOneAnother
        {
            get
            {
                return factorsContainedinOneAnother;
            }
            set
            {
                factorsContainedinOneAnother = value;
                OnPropertyChanged("FactorsContainedInOneAnother");
            }
        }
        
        /// <summary>
        /// True only when the action is enabled, Authenticate manages certificates, action
        /// certificate management is on and the working copy's template name is null or empty.
        /// </summary>
        public bool ActionSettingsError
        {
            get
            {
                return IsEnabled && AuthenticateManagesCertificatesValue && ActionCertificateManagement  && String.IsNullOrEmpty(certParams.TemplateCertificateName);

             }
        }

        /// <summary>
        /// A new command is created on every read and can always execute. The set is added before
        /// its pairs are subscribed, so the subset check triggered by the add runs before toggles
        /// are observed.
        /// </summary>
        public ICommand AddSetCommand
        {
            get
            {
                return new RelayCommand(x =>
                {
                    FactorSetViewModel newFactorSet = new FactorSetViewModel(this.aSets, this.allFactors);
                    aSets.Add(newFactorSet);
                    foreach (FactorPairViewModel item in newFactorSet.FactorsSet)
                    {
                        item.PropertyChanged += CheckSetsForSubsets;
                    }

                    MultyFactorAuthenticationPluginModel.IsProfileChanged = true;

                }, c => true);

            }
        }

        /// <summary>
        /// Creates a numbered action, shows its settings dialog modally, and appends it to the
        /// shared collection only if CloseWindowCommand runs; closing the dialog any other way
        /// discards it.
        /// </summary>
        public ICommand AddActionCommand
        {
            get
            {
                return new RelayCommand(x =>
                {
                    int actionID = 1;
                    // Picks the first number from 1 to 99 whose formatted name no sibling uses as
                    // DisplayName. Example: if 1 and 2 are taken, 3 is used. If all are taken, the
                    // loop exits with 100.
                    for (; actionID < 100; ++actionID)
                    {
                        string newActionName = string.Format(Resources.NewActionName, actionID);
                        if (this._policyContainer.Any(pol => pol.DisplayName.Equals(newActionName)) == false)
                        {
                            break;
                        }       
                    }

                    var newPolicyModel = new PolicyModel(new ActionDefinition { 
                        Name = string.Format(Resources.NewActionName, actionID),
                        DisplayName = string.Format(Resources.NewActionName, actionID)}, false);
                    newPolicyModel.ActionInitialization();
                    
                    PolicyInstanceViewModel newAction = new PolicyInstanceViewModel(this._policyContainer, newPolicyModel, 1);
                    // New actions start with certificate management on, managed by Authenticate,
                    // and unattended (AttendedCertificateValue false).
                    newAction.ActionCertificateManagement = true;
                    newAction.AuthenticateManagesCertificatesValue = true;
                    newAction.UnattendedCertificateValue = true;
                    // Completion copies the temporary name into DisplayName and Name, commits the
                    // working copies as new objects, appends the action, notifies this instance's
                    // bindings, then closes and clears the dialog reference.
                    newAction.CloseWindowCommand = new RelayCommand(p =>
                    {
                        newAction.DisplayName = newAction.TemporaryDisplayName;
                        newAction.policyModel.ActionDef.Name = newAction.TemporaryDisplayName;
                        newAction.policyModel.certParams = new CertificateParameters(newAction.certParams);
                        newAction.policyModel.actionParams = new ActionParameters(newAction.actionParams);

                        this._policyContainer.Add(newAction);

                        OnPropertyChanged("IsLastAction");
                        OnPropertyChanged("ActionSettingsError");
                        newAction.Win.Close();
                        newAction.Win = null;
                        MultyFactorAuthenticationPluginModel.IsProfileChanged = true;

                    }, c => newAction.Win != null && newAction.allSettingsAreClear);

                    var actionView = new ActionSettingsView()
                    {
                        DataContext = newAction,
                        Width = 583,
                        Height = 250,
                        Title = newAction.DisplayName
                    };

                    newAction.Win = actionView;
                    // ShowDialog blocks until the window closes, so the command returns only after
                    // the dialog has been completed or dismissed.
                    actionView.ShowDialog();

                }, c => true);

            }
        }

        /// <summary>
        /// Removes this instance from the shared collection, then raises IsLastAction on every
        /// remaining sibling because the last element may have changed.
        /// </summary>
        public ICommand DeleteActionCommand
        {
            get
            {
                return new RelayCommand(x => 
                { 
                    _policyContainer.Remove(this);
                    foreach (PolicyInstanceViewModel action in _policyContainer)
                    {
                        action.refreshLastActionProperty();
                    }

                    MultyFactorAuthenticationPluginModel.IsProfileChanged = true;
            
                }, c => true);
            }
        }

        public ICommand EditFactorCommandButton
        {
            get
            {
                return new RelayCommand(x =>
                {
                    // The working copies are refreshed from the model each time the dialog opens,
                    // so edits left in a dismissed dialog are thrown away.
                    TemporaryDisplayName = DisplayName;
                    this.certParams = new CertificateParameters(this.policyModel.certParams);
                    this.actionParams = new ActionParameters(this.policyModel.actionParams);

                    // Since the user has clicked 'Done' from the ActionSettingsWindow, we need to map back tempDisplayName
                    CloseWindowCommand = new RelayCommand(p =>
                    {
                        DisplayName = TemporaryDisplayName;
                        if (this.IsOriginalAction == false)
                        {
                            this.policyModel.ActionDef.Name = DisplayName;
                        }
                        // The profile is marked changed only when Equals reports a difference
                        // between the model's parameters and the working copies; a display-name
                        // change alone does not set the flag here.
                        if (!this.policyModel.certParams.Equals(this.certParams) || !this.policyModel.actionParams.Equals(this.actionParams))
                            MultyFactorAuthenticationPluginModel.IsProfileChanged = true;

                        // Committed as new objects, so later dialog edits to the working copies do
                        // not reach the model until the next completion.
                        this.policyModel.certParams = new CertificateParameters(this.certParams);
                        this.policyModel.actionParams = new ActionParameters(this.actionParams);
                        
                        
                        OnPropertyChanged("ActionSettingsError");
                        Win.Close();
                        Win = null;
                    }, c => Win != null && allSettingsAreClear);



                    var actionView = new ActionSettingsView()
                    {
                        DataContext = this,
                        Width = 583,
                        Height = 250,
                        Title = DisplayName
                    };

                    Win = actionView;
                    actionView.ShowDialog();
                });
            }
        }

        public ICommand CloseWindowCommand { get; set; }

        /// <summary>
        /// Closes and clears the dialog without copying the working values back to the model.
        /// </summary>
        public ICommand Window_Closing
        {
            get
            {
                return new RelayCommand(x =>
                {
                    Win.Close();
                    Win = null;
                }, c => true);
            }
        }

        /// <summary>
        /// Compares against the collection's last element; Last throws on an empty collection, and
        /// an action not yet added is never last.
        /// </summary>
        public bool IsLastAction
        {
            get
            {
                return this == _policyContainer.Last();
            }
        }

        /// <summary>
        /// Calls PropertyChanged notify for isLastAction
        /// </summary>
        public void refreshLastActionProperty()
        {
            this.OnPropertyChanged("IsLastAction");
        }


        /// <summary>
        /// Clears every factor toggle in every set; each toggle raises PropertyChanged, which
        /// reruns the subset check.
        /// </summary>
        public void unselectAllFactors()
        {
            foreach (var itemVM in this.aSets)
            {
                foreach (FactorPairViewModel item2VM in itemVM.FactorsSet)
                {
                    item2VM.IsEnable = false;
                }
            }
        }

        /// <summary>
        /// Clears all toggles, then for each required group picks the first member present in
        /// factorDefinitions, falling back to the group's first member, and enables it in the first
        /// set only. Example: group [X, Y] with Y chosen enables Y; an empty group yields null, so
        /// no factor is enabled.
        /// </summary>
        public void AddRequiredSet(IEnumerable<FactorDefinition> factorDefinitions)
        {
            unselectAllFactors();

            foreach (var requiredGroup in this.policyModel.ActionDef.Prerequisites.RequiredFactors)
            {
                string factorName = requiredGroup.Group.FirstOrDefault(requiredFact => factorDefinitions.Any(chosenFact => chosenFact.Name == requiredFact)) ?? requiredGroup.Group.FirstOrDefault();
               
                FactorPairViewModel selectedFactorVM = this.aSets.FirstOrDefault().FactorsSet.FirstOrDefault(fs => fs.FactorDefinition.Name == factorName);
                if (selectedFactorVM != null)
                {
                    selectedFactorVM.IsEnable = true;
                }

            }
        }
        #endregion Commands
    }
}
