/*
 * Models that an authentication profile editor uses to edit one policy and its factors, and to
 * convert them to and from the saved profile objects. PolicyModel wraps an ActionDefinition.
 * FromPolicyInstance loads its factors and factor sets from a parsed PolicyInstance, Validate
 * checks the edited state, and ToPolicyInstace builds the saved form from the user-built factor
 * sets. FactorModel is built either from a bare definition (default values) or from a saved
 * declaration (stored values). It converts back to both saved shapes and checks the PIN and smart
 * card rules. ParameterModel pairs a definition with a string value and compares typed values, and
 * the smart card classes bundle certificate and other parameters.
 */
using AuthenticateProfileEditor.Model;
using AuthenticateProfileEditor.Properties;
using AuthenticateProfileEditor.View.Behaviors;
using AuthenticateProfileEditor.ViewModel;
using ProfileEditorCommons;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;

namespace AuthenticateProfileEditor.Model
{
    /// <summary>
    /// Represents a policy.
    /// </summary>
    public class PolicyModel
    {
        /// <summary>
        /// Every separator carries a space on both sides, so a match needs whitespace around the
        /// word or symbol. CONDITIONS holds the union of the AND and OR forms.
        /// </summary>
        public static readonly string[] CONDITIONS_AND = { " and ", " & " };
        public static readonly string[] CONDITIONS_OR = { " or ", " | " };
        public static readonly string[] CONDITIONS = { " and ", " or ", " & ", " | " };

        /// <summary>
        /// The factor sets built in the editor. ToPolicyInstace emits one saved FactorSet per
        /// entry, in collection order. Validate requires at least one entry and no two entries that
        /// are equal by IsEquals.
        /// </summary>
        public ObservableCollection<FactorSetViewModel> FactorsCustomRelation;

        /// <summary>
        /// FromPolicyInstance sets this to true when a source instance exists and to false when it
        /// is null.
        /// </summary>
        public bool IsEnabled { get; set; } // If the policy is enabled, it should be added to the file. Otherwise, not.

        public ActionDefinition ActionDef { get; set; }

        /// <summary>
        /// The factors used in this policy.
        /// </summary>
        public List<FactorModel> Factors { get; set; }

        /// <summary>
        /// Filled by FromPolicyInstance with the loaded sets exactly as read. ToPolicyInstace does
        /// not read it and builds its sets from FactorsCustomRelation instead.
        /// </summary>
        internal List<FactorSet> FactorSets { get; private set; }

        /// <summary>
        /// These pass straight through to ActionDef, so reading or writing them needs a non-null
        /// ActionDef. PolicyName, in contrast, tolerates a null ActionDef.
        /// </summary>
        public CertificateParameters certParams { get { return ActionDef.certParams; } set { ActionDef.certParams = value; } }
        public ActionParameters actionParams { get { return ActionDef.actionParams; } set { ActionDef.actionParams = value; } }

        public bool IsWAL { get { return ActionDef.IsWAL; } }
        public bool IsOsLogin { get { return ActionDef.IsOsLogin; } }
        public bool IsVPN { get { return ActionDef.IsVPN; } }

        /// <summary>
        /// Defaults to true through the constructor. ActionInitialization reads it to decide
        /// whether the action manages certificates.
        /// </summary>
        public bool IsOriginalAction { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="PolicyModel"/> class.
        /// </summary>
        /// <param name="ad">The action definition of this policy.</param>
        public PolicyModel(ActionDefinition ad, bool isOriginalAction = true)
        {
            // Every collection is created here, so callers and FromPolicyInstance can add to them
            // without null checks. The action definition argument is stored without a null check.
            this.ActionDef = ad;
            Factors = new List<FactorModel>();
            FactorsCustomRelation = new ObservableCollection<FactorSetViewModel>();
            FactorSets = new List<FactorSet>();
            this.IsOriginalAction = isOriginalAction;
        }

        /// <summary>
        /// Gets the name of this policy, which is used as header in tabs and when saving the profile file.
        /// </summary>
        public string PolicyName
        {
            get
            {
                if (ActionDef != null)
                {
                    // DisplayName wins unless it is null or empty. For example, Name "vpn" with
                    // DisplayName "" yields "vpn", and with no ActionDef the result is an empty
                    // string.
                    return (string.IsNullOrEmpty(ActionDef.DisplayName)) ? ActionDef.Name : ActionDef.DisplayName;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Resets the action's certificate and action parameters to fixed defaults.
        /// FromPolicyInstance calls it when the profile has no instance for this action.
        /// </summary>
        public void ActionInitialization()
        {
            // Certificate management is off only for an original action that is not VPN. A VPN
            // action or a non-original action gets it turned on, which makes Validate demand a
            // template name.
            if (this.IsOriginalAction == true && !IsVPN)
                this.certParams.ActionCertificateManagement = false;
            else
                this.certParams.ActionCertificateManagement = true;
            // Every field below is overwritten unconditionally, so calling this discards any
            // values the user already entered. The WAL tolerance is stored as the string "5", not
            // a number.
            this.certParams.AuthenticateCacheTimeValue = 10;
            this.certParams.CAurlValue = "";
            this.certParams.CertificateWebServerValue = "";
            this.certParams.TemplateCertificateName = "";
            this.certParams.AttendedCertificateValue = false;
            this.certParams.AuthenticateManagesCertificates = true;
            this.actionParams.OSPasswordBlock =false;
            this.actionParams.WALTimeTolerance = "5";
        }

        /// <summary>
        /// Converts this policy to a policy instance.
        /// </summary>
        /// <returns>A policy instance.</returns>
        public PolicyInstance ToPolicyInstace()
        {
            // The saved instance is identified only by the action definition's Id. Its factor sets
            // come entirely from FactorsCustomRelation.
            var policyInstance = new PolicyInstance
            {
                ID = ActionDef.Id,
            };


            // Each custom set becomes one FactorSet, even when none of its items are enabled or
            // matched. In that case an empty set is still added.
            foreach (var set in this.FactorsCustomRelation)
            {
                var factorSets = new FactorSet();

                foreach (var item in set.FactorsSet)
                {
                    if (item.IsEnable)
                    {
                        // Matches the item's DeclarationName against a factor's definition
                        // DisplayName, ignoring case, so "PIN" and "pin" match; the first match
                        // wins. Disabled items and names with no match are skipped without error.
                        var factor = this.Factors.Where(x => x.FactorDef.DisplayName.ToLowerInvariant() == item.DeclarationName.ToLowerInvariant()).FirstOrDefault();

                        if (factor != null)
                        {
                            // One non-continuous member is enough to clear IsForceContinuous for
                            // the whole set. Nothing in this loop sets it back to true.
                            if (!factor.FactorDef.IsContinuous)
                            {
                                factorSets.IsForceContinuous = false;
                            }
                            factorSets.Instances.Add(factor.ToFactorInstance());
                        }
                    }
                }

                policyInstance.FactorSets.Add(factorSets);
            }

            return policyInstance;
        }

        /// <summary>
        /// Validates this policy.
        /// </summary>
        /// <exception cref="ProfileEditorCommons.InvalidProfileException">Policy is not valid.</exception>
        public void Validate()
        {
            // Checks run in a fixed order and the first failure throws: factors present, unique
            // definition names, a valid custom relation, a certificate template, then each
            // factor's own rules. Duplicates are judged by FactorDef.Name, so two factors with
            // different declaration names but the same definition are rejected.
            if (this.Factors == null || this.Factors.Count == 0)
            {
                throw new InvalidProfileException(string.Format(Resources.Error_NoFactorsForPolicyInstance, this.ActionDef.DisplayName));
            }
            else if (this.Factors.Select(f => f.FactorDef.Name).Distinct().Count() != this.Factors.Count)
            {
                throw new InvalidProfileException(string.Format(Resources.Error_DuplicateFactorForPolicyInstance, this.ActionDef.DisplayName));
            }
            else
            {
                var blocking_factors_not_in_set = this.Factors.SelectMany(f => f.FactorDef.BlockingFactors).Where(bf => this.Factors.Any(fa => fa.FactorDef.Name == bf.Name));
            }


            // An empty relation list fails here as well as one with repeated sets (see
            // IsFactorsCustomRelationValid).
            if (!this.IsFactorsCustomRelationValid(this.FactorsCustomRelation))
            {
                throw new InvalidProfileException(string.Format(Resources.Error_CustomConditionNotValid, this.ActionDef.DisplayName));
            }


            // Validate if the certificate is correct
            if (certParams.AuthenticateManagesCertificates && certParams.ActionCertificateManagement && (string.IsNullOrEmpty(certParams.TemplateCertificateName)))
            {
                // A template name is required only when both certificate flags are true. After
                // ActionInitialization on a VPN or non-original action both flags are true and the
                // template is "", so saving fails until a template is chosen.
                throw new InvalidProfileException(string.Format(Resources.InvalidTemplateAtSaveErrorMessage, this.ActionDef.DisplayName));
            }


            // Per-factor checks come last, so policy-level errors are reported before any
            // parameter error.
            foreach (var FactorModel in this.Factors)
            {
                FactorModel.Validate();
            }
        }


        /// <summary>
        /// Returns false for an empty list. Otherwise it counts, for each entry, how many entries
        /// IsEquals reports as equal, and the count includes the entry itself. Every count must be
        /// exactly 1. For example, with [A, B, A2] where A2 equals A, A counts 2 and the result is
        /// false. The check does a quadratic number of comparisons.
        /// </summary>
        private bool IsFactorsCustomRelationValid(ObservableCollection<FactorSetViewModel> factorsCustomRelation)
        {
            bool result = false;

            if (factorsCustomRelation.Count >= 1)
            {
                result = factorsCustomRelation.All(x => 1 == factorsCustomRelation.Count(y => x.IsEquals(y)));
            }

            return result;
        }


        /// <summary>
        /// Initializes the object to represent the information in the <paramref name="policyInstance"/> given.
        /// </summary>
        /// <param name="policyInstance">The source.</param>
        /// <param name="factorDecl">The declared factors of the <see cref="MainModel"/>.</param>
        internal void FromPolicyInstance(PolicyInstance policyInstance,
          List<FactorDeclaration> factorDecl)
        {
            // A missing instance means the action is not in the profile: it gets default
            // certificate parameters and is disabled, and no factors are loaded.
            if (policyInstance == null)
            {
                ActionInitialization(); // Want to add certificate parameters if they are not there
                IsEnabled = false;
                return;
            }
            IsEnabled = true;

            // Get factors
            var factorInstances = policyInstance.FactorSets.SelectMany(fs => fs.Instances);
            if (factorInstances != null && factorInstances.Count() > 0)
            {
                // Factors are de-duplicated by instance name, keeping the first occurrence in set
                // order. For example, sets {PIN, Card} and {PIN} yield two factors, PIN then Card.
                foreach (var factor in factorInstances.GroupBy(f => f.Name).Select(g => g.First()))
                {
                    // The declaration is found by exact, case-sensitive name. When none matches,
                    // FirstOrDefault passes null and the FactorModel constructor throws a
                    // NullReferenceException when it reads the declaration's Name.
                    this.Factors.Add(new FactorModel(factorDecl.FirstOrDefault(fd => fd.Name == factor.Name)));
                }
            }


            // Get factorsRelations
            foreach (var set in policyInstance.FactorSets)
            {
                // The loaded sets are kept as they are. FactorsCustomRelation is not filled here.
                this.FactorSets.Add(set);
            }
        }
    }

    /// <summary>
    /// Plain holder for a certificate's file name and thumbprint, with no checks on either value.
    /// </summary>
    public class SmartCardCertificateModel
    {
        public string FileName { get; set; }
        public string CertThumbprint { get; set; }

        public SmartCardCertificateModel(string fileName, string certThumbprint)
        {
            FileName = fileName;
            CertThumbprint = certThumbprint;
        }
    }

    /// <summary>
    /// Editable form of one smart card certificate. Both values are ParameterModels tied to the
    /// certificate definition's parameter definitions.
    /// </summary>
    public class SmartCardCertificateParameterModel
    {
        public ParameterModel FileName { get; set; }
        public ParameterModel CertThumbprint { get; set; }

        /// <summary>
        /// Starts both values from the definition defaults, or "" where a default is null.
        /// </summary>
        public SmartCardCertificateParameterModel(SmartCardCertificateDefinition certDefinition)
        {
            FileName = new ParameterModel(certDefinition.FileName);
            CertThumbprint = new ParameterModel(certDefinition.CertThumbprint);
        }

        /// <summary>
        /// Takes the saved values from the instance and keeps the definition only for metadata such
        /// as the name.
        /// </summary>
        public SmartCardCertificateParameterModel(SmartCardCertificateParameterInstance certInst, SmartCardCertificateDefinition certDefinition)
        {
            FileName = new ParameterModel(certInst.FileName, certDefinition.FileName);
            CertThumbprint = new ParameterModel(certInst.CertThumbprint, certDefinition.CertThumbprint);
        }

        public SmartCardCertificateParameterInstance ToParameterInstance()
        {
            // Parameter names come from the definitions, so both definitions must be non-null
            // here.
            return new SmartCardCertificateParameterInstance { FileName = FileName.ToParameterInstance(), CertThumbprint = CertThumbprint.ToParameterInstance() };
        }
    }

    /// <summary>
    /// Groups every smart card parameter of one factor. FactorModel creates it in both constructors
    /// and converts it through ToParameterInstance.
    /// </summary>
    public class SmartCardParameterModels
    {
        public ObservableCollection<SmartCardCertificateParameterModel> SmartCardCertificates { get; set; }
        public ParameterModel SmartCardOids { get; set; }
        public ParameterModel SmartCardReaderName { get; set; }
        public ParameterModel SmartCardReplay { get; set; }
        public ParameterModel SmartCardClrFrequency { get; set; }

        public SmartCardParameterModels(IEnumerable<SmartCardCertificateParameterModel> smartCardCerts, ParameterModel smartCardOids, ParameterModel smartCardReaderName,
            ParameterModel smartCardReplay, ParameterModel smartCardClrFrequency)
        {
            // The given sequence is copied into a new observable collection that the editor can
            // add to or remove from. The certificate objects themselves are shared, not copied.
            SmartCardCertificates = new ObservableCollection<SmartCardCertificateParameterModel>(smartCardCerts);
            SmartCardOids = smartCardOids;
            SmartCardReaderName = smartCardReaderName;
            SmartCardReplay = smartCardReplay;
            SmartCardClrFrequency = smartCardClrFrequency;
        }

        /// <summary>
        /// Converts each certificate in collection order, then the four scalar parameters. Every
        /// one of the five parameter models must be non-null.
        /// </summary>
        public SmartCardParameterInstance ToParameterInstance()
        {
            var scCertParams = new List<SmartCardCertificateParameterInstance>();
            foreach (SmartCardCertificateParameterModel certParam in SmartCardCertificates)
            {
                scCertParams.Add(certParam.ToParameterInstance());
            }
            return new SmartCardParameterInstance { SmartCardCertificates = scCertParams, SmartCardOids = SmartCardOids.ToParameterInstance(), SmartCardReaderName = SmartCardReaderName.ToParameterInstance(), SmartCardReplay = SmartCardReplay.ToParameterInstance(), SmartCardClrFrequency = SmartCardClrFrequency.ToParameterInstance() };
        }
    }


    /// <summary>
    /// Represents a factor.
    /// </summary>
    public class FactorModel
    {
        /// <summary>
        /// The actual factor this model represents.
        /// </summary>
        public FactorDefinition FactorDef { get; set; }

        /// <summary>
        /// Unique name of this instance.
        /// </summary>
        public string Name { get; set; }


        /// <summary>
        /// Parameters associated with this factor.
        /// </summary>
        public List<ParameterModel> Parameters { get; set; }

        #region PIN restriction parameters
        public ParameterModel PinMinLength { get; set; }

        /// <summary>
        /// Parses as a short and widens to int. A non-numeric value throws a FormatException and a
        /// value outside -32768..32767 throws an OverflowException; for example, "6" gives 6.
        /// Validate relies on this property.
        /// </summary>
        public int PinMinLengthValue { get { return short.Parse(this.PinMinLength.Value); } }

        public ParameterModel PinMinUnique { get; set; }

        public int PinMinUniqueValue { get { return short.Parse(this.PinMinUnique.Value); } }
        #endregion PIN restriction parameters

        #region Soft Token parameters
        public ParameterModel PreferSoftBt { get; set; }
        #endregion Soft Token parameters

        #region Smart Card parameters
        /// <summary>
        /// Both constructors always assign this, so conversion and validation can use it without a
        /// null check.
        /// </summary>
        public SmartCardParameterModels SmartCardParams { get; set; }
        #endregion Smart Card parameters
        
        /// <summary>
        ///  Constructor of the FactorModel; used when parsing the profile file.
        /// </summary>
        public FactorModel(FactorDefinition fd, string name = null)
        {
            // Builds a factor with definition defaults: no general parameters and no certificates.
            // Name always comes from the definition's DeclarationName. The definition's
            // SmartCardParameters must be non-null.
            FactorDef = fd;
            Name = fd.DeclarationName;
            Parameters = new List<ParameterModel>();
            PinMinLength = new ParameterModel(fd.PinMinLength);
            PinMinUnique = new ParameterModel(fd.PinMinUnique);
            PreferSoftBt = new ParameterModel(fd.PreferSoftBt);
            SmartCardParams = new SmartCardParameterModels(new List<SmartCardCertificateParameterModel>(), new ParameterModel(fd.SmartCardParameters.SmartCardOids),
                new ParameterModel(fd.SmartCardParameters.SmartCardReaderName), new ParameterModel(fd.SmartCardParameters.SmartCardReplay),
                new ParameterModel(fd.SmartCardParameters.SmartCardClrFrequency));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FactorModel"/> class.
        /// </summary>
        /// <param name="factorDeclaration">The factor declaration.</param>
        public FactorModel(FactorDeclaration factorDeclaration)
        {
            // Builds a factor from a saved declaration: every stored value comes from the
            // declaration, and the definition only supplies metadata.
            this.Name = factorDeclaration.Name;
            this.FactorDef = factorDeclaration.Definition;
            Parameters = new List<ParameterModel>();
            foreach (var paramInst in factorDeclaration.Params)
            {
                // Match description
                Parameters.Add(new ParameterModel(paramInst, factorDeclaration.Definition.Parameters.FirstOrDefault(pd => pd.Name == paramInst.Name)));
            }
            PinMinLength = new ParameterModel(factorDeclaration.PinMinLength, factorDeclaration.Definition.PinMinLength);
            PinMinUnique = new ParameterModel(factorDeclaration.PinMinUnique, factorDeclaration.Definition.PinMinUnique);
            PreferSoftBt = new ParameterModel(factorDeclaration.PreferSoftBt, factorDeclaration.Definition.PreferSoftBt);
            List<SmartCardCertificateParameterModel> smartCardCerts = new List<SmartCardCertificateParameterModel>();
            // Every saved certificate is paired with the same single certificate definition.
            foreach (var certInstance in factorDeclaration.SmartCardParameterInstances.SmartCardCertificates)
            {
                smartCardCerts.Add(new SmartCardCertificateParameterModel(certInstance, factorDeclaration.Definition.SmartCardParameters.SmartCardCertificate));
            }
            SmartCardParams = new SmartCardParameterModels(smartCardCerts, new ParameterModel(factorDeclaration.SmartCardParameterInstances.SmartCardOids, factorDeclaration.Definition.SmartCardParameters.SmartCardOids),
                new ParameterModel(factorDeclaration.SmartCardParameterInstances.SmartCardReaderName, factorDeclaration.Definition.SmartCardParameters.SmartCardReaderName),
                new ParameterModel(factorDeclaration.SmartCardParameterInstances.SmartCardReplay, factorDeclaration.Definition.SmartCardParameters.SmartCardReplay),
                new ParameterModel(factorDeclaration.SmartCardParameterInstances.SmartCardClrFrequency, factorDeclaration.Definition.SmartCardParameters.SmartCardClrFrequency));
        }

        public string toString()
        {
            // The header uses the definition's DisplayName, falling back to Name. It ends with ":"
            // when there are parameters and "." otherwise, and each parameter follows on its own
            // tab-indented line, e.g. "PIN:\n\tLength: 6\n". PIN and smart card values are not
            // included.
            var text = string.Format((Parameters.Any()) ? "{0}:\n" : "{0}.\n", (this.FactorDef.DisplayName == null || this.FactorDef.DisplayName == "") ? this.FactorDef.Name : this.FactorDef.DisplayName);
            foreach (var param in Parameters)
            {
                text += string.Format("\t{0}", param.toString());
            }
            return text;
        }

        /// <summary>
        /// Converts this factor to a factor instance.
        /// </summary>
        /// <returns>A factor instance.</returns>
        internal FactorInstance ToFactorInstance()
        {
            // The per-set form written into policies always has IsCondition set to true. It omits
            // the general Parameters and the smart card certificates and carries only the four
            // scalar smart card values.
            return new FactorInstance
            {
                Name = Name,
                IsCondition=true,
                // PIN restriction parameters
                PinMinLength = PinMinLength.ToParameterInstance(),
                PinMinUnique = PinMinUnique.ToParameterInstance(),

                // Soft Token parameters 
                PreferSoftBt = PreferSoftBt.ToParameterInstance(),

                // Smart Card parameters
                SmartCardParameterInstances = new SmartCardParameterInstance
                {
                    SmartCardOids = SmartCardParams.SmartCardOids.ToParameterInstance(),
                    SmartCardReaderName = SmartCardParams.SmartCardReaderName.ToParameterInstance(),
                    SmartCardReplay = SmartCardParams.SmartCardReplay.ToParameterInstance(),
                    SmartCardClrFrequency = SmartCardParams.SmartCardClrFrequency.ToParameterInstance()
                }
            };
        }

        /// <summary>
        /// The declaration form, unlike ToFactorInstance, includes the general Params and the
        /// certificate list through SmartCardParams.ToParameterInstance.
        /// </summary>
        internal FactorDeclaration ToFactorDeclaration()
        {
            var result = new FactorDeclaration()
            {
                Name = this.Name,
                Definition = this.FactorDef
            };
            foreach (ParameterModel param in this.Parameters)
            {
                result.Params.Add(param.ToParameterInstance());
            }
            // PIN restriction parameters
            result.PinMinLength = PinMinLength.ToParameterInstance();
            result.PinMinUnique = PinMinUnique.ToParameterInstance();
            // Soft Token parameters
            result.PreferSoftBt = PreferSoftBt.ToParameterInstance();
            // Smart Card parameters
            result.SmartCardParameterInstances = SmartCardParams.ToParameterInstance();
            return result;
        }

        internal void Validate()
        {
            // Validate PIN restriction parameters
            if (this.FactorDef.isPTD)
            {
                // Bounds are inclusive. Reading PinMinLengthValue parses the string, so a
                // non-numeric value throws a parse exception before the range check.
                if (this.PinMinLengthValue < this.PinMinLength.ParameterDef.Min || this.PinMinLengthValue > this.PinMinLength.ParameterDef.Max)
                {
                    throw new InvalidProfileException(string.Format(Resources.Error_FactorParameterOutOfRangeNumeric, Resources.MinPinLengthLabel, this.PinMinLengthValue, this.PinMinLength.ParameterDef.Min, this.PinMinLength.ParameterDef.Max));
                }

                if (this.PinMinUniqueValue < this.PinMinUnique.ParameterDef.Min || this.PinMinUniqueValue > this.PinMinUnique.ParameterDef.Max)
                {
                    throw new InvalidProfileException(string.Format(Resources.Error_FactorParameterOutOfRangeNumeric, Resources.MinPinUniqueDigitsLabel, this.PinMinUniqueValue, this.PinMinUnique.ParameterDef.Min, this.PinMinUnique.ParameterDef.Max));
                }

                // Unique digits may not exceed the length: length 4 with unique 5 throws, while 4
                // with 4 passes.
                if (this.PinMinUniqueValue > this.PinMinLengthValue)
                {
                    throw new InvalidProfileException(string.Format(Resources.Error_FactorParameterDependency_Higher_Less, Resources.MinPinUniqueDigitsLabel, Resources.MinPinLengthLabel));
                }
            }
            // Validate Smart Card parameters
            if (this.FactorDef.isSmartCard)
            {
                // A smart card factor needs at least one certificate.
                if (SmartCardParams.SmartCardCertificates.Any() == false)
                {
                    throw new InvalidProfileException(Resources.SmartCardGenericWarning);
                }

                // Only the literal "false", in any letter case, is rejected. Any other string,
                // including "", passes this check.
                if (SmartCardParams.SmartCardReplay.Value.ToLower() == "false")
                {
                    throw new InvalidProfileException(Resources.SmartCardGenericWarning);
                }

                // Splits on commas without trimming, so more than five pieces is rejected:
                // "a,b,c,d,e,f" gives 6. A piece such as " 1.2" keeps its leading space when it is
                // validated below.
                var ocids = this.SmartCardParams.SmartCardOids.Value.Split(',');
                if (ocids.Count() > 5)
                {
                    throw new InvalidProfileException(Resources.SmartCardTooManyOids);
                }
                // An empty value splits into one empty piece, which passes the count check.
                // Returning here ends Validate, and since this is the last check nothing else is
                // skipped.
                if (string.IsNullOrEmpty(this.SmartCardParams.SmartCardOids.Value))
                    return;
                foreach (string oid in ocids)
                {
                    // Each piece runs through OIDValueRule with a null culture, and any result
                    // other than ValidResult rejects the whole list.
                    if (new OIDValueRule().Validate(oid, null) != ValidationResult.ValidResult)
                    {
                        throw new InvalidProfileException(Resources.SmartCardOidsNotAccepted);
                    }
                }
            }
        }

    }


    /// <summary>
    /// One parameter value held as a string together with its definition. The definition supplies
    /// the name, display name, type and numeric bounds.
    /// </summary>
    public class ParameterModel
    {
        /// <summary>
        /// Delegates to the definition, so a null ParameterDef makes reading Name, toString and
        /// ToParameterInstance throw.
        /// </summary>
        public string Name { get { return this.ParameterDef.Name; } }

        public ParameterDefinition ParameterDef { get; set; }

        public string Value { get; set; }

        public ParameterModel(ParameterDefinition pd)
        {
            ParameterDef = pd;
            // A definition with a null default starts with an empty string, so Value is not null
            // after this constructor.
            Value = pd.Default != null ? pd.Default : "";
        }

        public ParameterModel(ParameterInstance p, ParameterDefinition parameterDefinition)
        {
            ParameterDef = parameterDefinition;
            // The saved value is taken as is, and the definition may be null when no definition
            // parameter matched.
            Value = p.Value;
        }

        public string toString()
        {
            // Uses DisplayName, falling back to Name, e.g. "Length: 6\n".
            return string.Format("{0}: {1}\n", (string.IsNullOrEmpty(this.ParameterDef.DisplayName)) ? Name : this.ParameterDef.DisplayName, Value);
        }

        internal ParameterInstance ToParameterInstance()
        {
            // The saved name always comes from the definition, not from any stored instance.
            return new ParameterInstance
            {
                // Match factor deffinition
                Name = this.Name,
                Value = this.Value
            };
        }


        /// <summary>
        /// Returns the sign of CompareTo between the typed values: negative, zero or positive. Both
        /// parameters must have the same definition type, and an unparseable value on either side
        /// throws an InvalidProfileException naming that parameter.
        /// </summary>
        public int CompareValue(ParameterModel other)
        {
            if (this.ParameterDef.Type != other.ParameterDef.Type)
            {
                throw new InvalidProfileException(string.Format(Resources.Error_FactorParameterDependency_MissmatchType));
            }
            else
            {
                switch (this.ParameterDef.Type)
                {
                    // Parsed with bool.TryParse, so false orders before true.
                    case Helper.TypeOptions.BOOL:
                        bool intValueBool;
                        if (!bool.TryParse(this.Value, out intValueBool))
                        {
                            throw new InvalidProfileException(string.Format(Resources.Error_InvalidFactorParameter, this.Name, this.Value));
                        }
                        bool ohterIntValueBool;
                        if (!bool.TryParse(other.Value, out ohterIntValueBool))
                        {
                            throw new InvalidProfileException(string.Format(Resources.Error_InvalidFactorParameter, other.Name, other.Value));
                        }
                        return intValueBool.CompareTo(ohterIntValueBool);

                    // Values must match a Level3 member name exactly, with case, and they are
                    // ordered by the enum's underlying values.
                    case Helper.TypeOptions.LEVEL3:
                        if (!Enum.GetNames(typeof(Helper.Level3)).Contains(this.Value))
                        {
                            throw new InvalidProfileException(string.Format(Resources.Error_InvalidFactorParameter, this.Name, this.Value));
                        }
                        if (!Enum.GetNames(typeof(Helper.Level3)).Contains(other.Value))
                        {
                            throw new InvalidProfileException(string.Format(Resources.Error_InvalidFactorParameter, other.Name, other.Value));
                        }
                        Helper.Level3 levelValue = (Helper.Level3)Enum.Parse(typeof(Helper.Level3), this.Value);
                        Helper.Level3 otherLevelValue = (Helper.Level3)Enum.Parse(typeof(Helper.Level3), other.Value);
                        return levelValue.CompareTo(otherLevelValue);

                    // Plain string comparison: "9" against "10" is positive here, whereas NUMERIC
                    // gives negative for the same pair. A null Value on this side throws.
                    case Helper.TypeOptions.TEXT:
                        return this.Value.CompareTo(other.Value);
                    // Parsed with int.TryParse, so "9" against "10" compares 9 with 10 and returns
                    // -1.
                    case Helper.TypeOptions.NUMERIC:
                        int intValue;
                        if (!int.TryParse(this.Value, out intValue))
                        {
                            throw new InvalidProfileException(string.Format(Resources.Error_InvalidFactorParameter, this.Name, this.Value));
                        }
                        int ohterIntValue;
                        if (!int.TryParse(other.Value, out ohterIntValue))
                        {
                            throw new InvalidProfileException(string.Format(Resources.Error_InvalidFactorParameter, other.Name, other.Value));
                        }
                        return intValue.CompareTo(ohterIntValue);

                    // Any type not handled above, even when both sides share it, throws.
                    default:
                        throw new InvalidProfileException(string.Format(Resources.Error_UnknownFactorParameterType, this.Name));
                }
            }
        }
    }

    /// <summary>
    /// Util class we use to separate casses of Source of repeated entries
    /// </summary>
    public class UniqueList<T> : List<T>
    {
        /// <summary>
        /// Hides List.Add rather than overriding it, so this runs only through a UniqueList-typed
        /// reference. Removing the first equal item and appending moves a repeat to the end: [a, b,
        /// c] plus a gives [b, c, a].
        /// </summary>
        public new void Add(T item)
        {
            /* We just ensure that we won't rpeat entities, but we won't guarantee the order
             */
            this.Remove(item);
            base.Add(item);
        }
    }

}
