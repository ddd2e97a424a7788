/*
 * Holds the editor's shared state for a multi-factor authentication policy profile and converts it
 * between the editable MFAPolicyModel and the profile XML. The constructor seeds policy
 * definitions from an embedded default configuration, and LoadActions merges more action files
 * found under the plugin folder. GetProfile copies the edited model into Policy, signs its TLV
 * encoding with SigningCertificate and fills the host settings. SetProfile goes the other way: it
 * recovers the signing certificate, decodes the compiled policy and rebuilds MFAModel.Policies.
 * Both directions share the MFAPolicyModel singleton and the Policy object, and SetProfile must
 * call SetActionSettings before the policy models are rebuilt.
 */
using AuthenticateProfileEditor.Helper;
using BraneVio.Models;
using ProfileEditorCommons;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace AuthenticateProfileEditor.Model
{
    public class MultyFactorAuthenticationPluginModel
    {
        /// <summary>
        /// GetProfile writes this flag into the first setting of the "Telemetry" host section as
        /// "2" when true and "1" when false, and SetProfile reads it back the same way.
        /// </summary>
        public bool Telemetry;
        private CustomX509Certificate2 _signingCertificate = null;
        /// <summary>
        /// Assigning a non-null certificate also recomputes the P7B text and the Base64 thumbprint
        /// that GetProfile embeds. LastCertificatesStore is read at that moment, so set it before
        /// the certificate.
        /// </summary>
        public CustomX509Certificate2 SigningCertificate
        {
            get
            {
                return this._signingCertificate;
            }
            set
            {
                this._signingCertificate = value;
                if (value != null)
                {
                    CertificateP7B = SignPolicy.GetP7BBase64(SigningCertificate, LastCertificatesStore);
                    CertificateThumbprint = SignPolicy.GetHexToBase64(SigningCertificate.Thumbprint);
                }
            }
        }
        /// <summary>
        /// Both values are derived only in the SigningCertificate setter and are copied unchanged
        /// into the administrative certificate node of the profile.
        /// </summary>
        private String CertificateP7B { get; set; }
        private String CertificateThumbprint { get; set; }
        public X509Certificate2Collection LastCertificatesStore { get; set; }
        internal MFAPolicyModel MFAModel { get; set; }
        public MFAPolicy Policy { get; set; }
        /// <summary>
        /// Pairs of source (a file name or an action key) and message. LoadActions appends to this
        /// list and does not clear it.
        /// </summary>
        public List<KeyValuePair<string, string>> ActionErrors { get; set; }
        public SolutionFramework Solution
        {
            get { return solution; }
        }
        private readonly SolutionFramework solution = new SolutionFramework
        {
            PluginGuid = new Guid("b4efb937-7caf-4b51-bc30-2224c5790f11"),
            Title = Properties.Resources.Title
        };
        /// <summary>
        /// The Instance getter creates this lazily on first access, and the constructor is private,
        /// so every caller gets this one object.
        /// </summary>
        private static MultyFactorAuthenticationPluginModel _instance;

        internal static bool IsProfileChanged { get; set; }
        
        public bool ActionsLoaded { get; set; }

        public static MultyFactorAuthenticationPluginModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MultyFactorAuthenticationPluginModel();
                }

                return _instance;
            }
        }
        private MultyFactorAuthenticationPluginModel()
        {
            // The defaults come from an embedded resource, so they are loaded with checkSignature
            // false and the whole document is deserialized.
            ActionErrors = new List<KeyValuePair<string, string>>();
            this.MFAModel = MFAPolicyModel.Instance;
            Policy = new MFAPolicy();
            MFAConfigurationFiles factors;
            using (Stream stream = GetType().Assembly.GetManifestResourceStream("AuthenticateProfileEditor.Resources.default.config"))
            {
                factors = LoadConfiguration(stream, checkSignature: false);
            }
            Policy.PolicyDefinitions.Actions = factors.Actions;
            Policy.PolicyDefinitions.Factors = factors.Factors;
            // When a default action has a parameter named "Unattended_", its display name and
            // description are copied into the static TLVPolicy fields. This makes that text from
            // the configuration available to the TLV code.
            if (factors.Actions != null && 0 < factors.Actions.Count)
            {
                var unAttendedParam = factors.Actions.SelectMany(action => action.Parameters).FirstOrDefault(p => p.Name == "Unattended_");
                if (unAttendedParam != null)
                {
                    TLVPolicy.UNATTENDED_DISPLAY_NAME = unAttendedParam.DisplayName;
                    TLVPolicy.UNATTENDED_DISCRIPRTION = unAttendedParam.Description;
                }
            }

        }

        /// <summary>
        /// Searches the plugin folder and all its subfolders for files whose names end in
        /// "actions.config". Each file is merged into one set of definitions, and that set is then
        /// unioned into the policy definitions. A file that fails to parse, or that yields no
        /// actions, is recorded in ActionErrors under its file name and does not stop the loop.
        /// </summary>
        public void LoadActions()
        {
            var pluginFolder = GetPluginFolder();
            var originalFactors = new MFAConfigurationFiles();
            foreach(var configFile in Directory.GetFiles(pluginFolder, "*actions.config", System.IO.SearchOption.AllDirectories))
            {
                try
                {
                    MFAConfigurationFiles factors;
                    using (Stream stream = new FileStream(configFile, FileMode.Open, FileAccess.Read))
                    {
                        factors = LoadConfiguration(stream, true);
                    }
                    if(factors.Actions.Count == 0)
                        throw new XmlException(Properties.Resources.ActionsParsingError);
                    // MergeActions returns its own error pairs, for example conflicts between
                    // files, and these are added to the same error list.
                    ActionErrors.AddRange(originalFactors.MergeActions(factors, checkDisblingActions: true));
                }
                catch(Exception ex)
                {
                    ActionErrors.Add(new KeyValuePair<string, string>(Path.GetFileName(configFile), ex.Message));
                }
            }
            // Only the merged result touches Policy.PolicyDefinitions, so a file that failed part
            // way through contributes nothing.
            ActionErrors.AddRange(Policy.PolicyDefinitions.UnionActions(originalFactors));

            ActionsLoaded = true;
        }
          

        /// <summary>
        /// With checkSignature true, the document must contain exactly one element named
        /// "configuration" at any depth. Only that element is copied into a new document and
        /// deserialized, so any sibling content, such as a signature block, is ignored. Zero or
        /// several such elements throw the actions parsing error.
        /// </summary>
        private MFAConfigurationFiles LoadConfiguration(Stream stream,bool checkSignature)
        {
            XmlDocument doc = new XmlDocument();
            using (StreamReader reader = new StreamReader(stream))
            {
                string output = reader.ReadToEnd();
                doc.LoadXml(output);
            }

            if (checkSignature)
            {
                var nodes = doc.GetElementsByTagName("configuration");
                if (nodes.Count != 1)
                    throw new XmlException(Properties.Resources.ActionsParsingError);
                XmlDocument doc2 = new XmlDocument();
                doc2.LoadXml(nodes[0].OuterXml);
                return AuthenticateProfileEditor.Helper.Utils.Deserialize<MFAConfigurationFiles>(doc2);
            }
            else
            {
                return AuthenticateProfileEditor.Helper.Utils.Deserialize<MFAConfigurationFiles>(doc);
            }
        }
        /// <summary>
        /// Case-insensitive match on Name. Returns the first match, or null when none matches.
        /// </summary>
        private Setting DeepSearchValue(Setting[] Settings, string name)
        {
            return Settings.Where(x => x.Name.ToLowerInvariant() == name.ToLowerInvariant()).FirstOrDefault();
        }
        private bool DeepSearchColl(ObservableCollection<Section> xmlStruct, ObservableCollection<AuthenticateProfileEditor.Model.ActionParameterDefinition> uiStruct, string name, out AuthenticateProfileEditor.Model.ActionParameterDefinition uiSetting, out Setting xmlSetting)
        {
            uiSetting = null;
            xmlSetting = null;
            var section = xmlStruct.Where(x => x.Settings.Any(y => y.Name.ToLowerInvariant() == name.ToLowerInvariant())).FirstOrDefault();
            if (!string.IsNullOrEmpty(section.Name))
            {
                if (!string.IsNullOrEmpty((xmlSetting = DeepSearchValue(section.Settings, name)).Name))
                {
                    return !string.IsNullOrEmpty((uiSetting = uiStruct.Where(x => name.ToLowerInvariant() == x.Name.ToLowerInvariant()).FirstOrDefault()).Name);
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the section with the given name, ignoring case, and then its "enabled" setting,
        /// also ignoring case. Returns whether that setting exists, so callers only write to a
        /// setting that was found.
        /// </summary>
        private bool GetEnabled(ObservableCollection<Section> xmlStruct, string name, out Setting xmlSetting)
        {
            xmlSetting = xmlStruct.Where(x => x.Name.ToLowerInvariant() == name.ToLowerInvariant()).FirstOrDefault().Settings.Where(y => y.Name.ToLowerInvariant() == "enabled").FirstOrDefault();
            return xmlSetting != null;
        }

        /// <summary>
        /// Call ValidateProfile first: signing needs a non-null SigningCertificate.
        /// </summary>
        internal XmlDocument GetProfile()
        {
            // ToString without a format uses the current culture, so the stored text depends on
            // the machine's culture settings.
            Policy.UpdateTime = DateTime.Now.ToUniversalTime().ToString();

            // Rebuilds Policy's declarations, custom actions and system settings from MFAModel
            // before the policy is encoded, so the TLV below reflects the current edits.
            TranslateToMfaPolicy();
            // A fresh MFAProfileModel provides the template host schema that the telemetry value
            // and GetHostSettings fill in. SingleOrDefault throws if the template has two
            // "Telemetry" sections.
            var profile = new MFAProfileModel();
            profile.Management.ManagedElement.MFAPolicy.HostPolicy.HostPolicySchema.Sections.Where(x => x.Name.Equals("Telemetry")).SingleOrDefault().Settings[0].Value = Telemetry ? "2" : "1";
            var fwPolicy = profile.Management.ManagedElement.MFAPolicy.FWPolicy;
            // The policy is TLV-encoded, signed with the chosen certificate, and stored as Base64
            // text in the compiled policy node.
            fwPolicy.CompiledPolicy.Policy = Convert.ToBase64String(SignPolicy.GetSignedPolicy(TLVPolicy.ToTLV(Policy), SigningCertificate));
            fwPolicy.AdministrativeCertificate.Certificate = CertificateP7B;
            fwPolicy.AdministrativeCertificate.thumbprint = CertificateThumbprint;

            profile.Management.ManagedElement.MFAPolicy.HostPolicy = GetHostSettings(profile.Management.ManagedElement.MFAPolicy.HostPolicy);
            var doc = Utils.Serialize<ManagementNode>(profile.Management);

            // Producing the XML counts as saving, so the static change flag is cleared.
            MultyFactorAuthenticationPluginModel.IsProfileChanged = false;
            return doc;
        }

        /// <summary>
        /// First writes "1" to the enabled setting of WalkAwayLock, VPNLogin and OSLogin. It then
        /// writes "2" for each of these that has an active policy. General_Management gets "2" when
        /// any policy is active. Example: with only OSLogin active, General_Management and OSLogin
        /// become "2", and WalkAwayLock and VPNLogin stay "1".
        /// </summary>
        private HostPolicyNode GetHostSettings(HostPolicyNode hostPlicy)
        {
            Setting pattern;
            if (GetEnabled(hostPlicy.HostPolicySchema.Sections, "General_Management", out pattern))
            {
                pattern.Value = MFAModel.ActivePolicies.Any() ? "2" : "1";
            }

            if (GetEnabled(hostPlicy.HostPolicySchema.Sections, "WalkAwayLock", out pattern))
            {
                pattern.Value = "1";
            }
            if (GetEnabled(hostPlicy.HostPolicySchema.Sections, "VPNLogin", out pattern))
            {
                pattern.Value = "1";
            }
            if (GetEnabled(hostPlicy.HostPolicySchema.Sections, "OSLogin", out pattern))
            {
                pattern.Value = "1";
            }
            foreach (var BP in MFAModel.ActivePolicies)
            {
                var name = BP.ActionDef.Name;
                switch (name)
                {
                    case "OSLogin":
                        if (GetEnabled(hostPlicy.HostPolicySchema.Sections, "OSLogin", out pattern))
                        {
                            pattern.Value = "2";
                        }                       
                        break;
                    case "WalkAwayLock":
                        if (GetEnabled(hostPlicy.HostPolicySchema.Sections, "WalkAwayLock", out pattern))
                        {
                            pattern.Value = "2";
                        }

                        // The time tolerance is taken from the first section holding a
                        // "TimeTolerance" setting, ignoring case, not necessarily the WalkAwayLock
                        // section. The continue statements end work on this policy just as break
                        // would.
                        var hostModelSchemasSection_WalkAwayLock = hostPlicy.HostPolicySchema.Sections.Where(x => x.Settings.Any(y => y.Name.ToLowerInvariant() == "TimeTolerance".ToLowerInvariant())).FirstOrDefault();
                        if (string.IsNullOrEmpty(hostModelSchemasSection_WalkAwayLock.Name))
                        {
                            continue;
                        }
                        pattern = DeepSearchValue(hostModelSchemasSection_WalkAwayLock.Settings, "TimeTolerance");
                        if (string.IsNullOrEmpty(pattern.Name))
                        {
                            continue;
                        }
                        // This is the value SetProfile carried over from the loaded host section,
                        // or the value the user edited.
                        pattern.Value = BP.ActionDef.actionParams.WALTimeTolerance;
                        break;
                    case "VPNLogin":
                        if (GetEnabled(hostPlicy.HostPolicySchema.Sections, "VPNLogin", out pattern))
                        {
                            pattern.Value = "2";
                        }
                        break;
                    default:
                        break;
                }
            }

            return hostPlicy;
        }

        /// <summary>
        /// Throws InvalidProfileException when no signing certificate is chosen, because GetProfile
        /// cannot sign without one. It then defers to the policy model's own validation.
        /// </summary>
        internal void ValidateProfile()
        {
            if (SigningCertificate == null)
            {
                throw new InvalidProfileException(AuthenticateProfileEditor.Properties.Resources.Error_NoSigningCert);
            }
            MFAModel.Validate();
        }

        /// <summary>
        /// The value depends only on the parameter name. Any name not listed gets an empty string.
        /// </summary>
        private string parseParam(Model.ActionParameterDefinition param, Section section)
        {
            var value = "";
            switch (param.Name)
            {
                case "IsNotPasswordRequestOnRestart":
                    value = "true";
                    break;
                case "IsPasswordRequestOnRestart":
                case "IsEncryptedDriveRequiredForStoredCredentials":
                    value = "false";
                    break;
                case "MaxValidityHours":
                case "MaxValidityHoursWhenLocked":
                    value = "24";
                    break;
                default:
                    break;
            }
            return value;
        }

        private void removeDefaultSchema(HostPolicyNode hostPolicy)
        {
            //remove old elements
            if (hostPolicy.HostPolicySchema.Sections.Count > 6)
            {
                for (int i = 0; i < 6; i++)
                {
                    hostPolicy.HostPolicySchema.Sections.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Runs on the policy models that exist before SetProfile replaces them. OSLogin parameters
        /// get the fixed values from parseParam. WalkAwayLock takes its TimeTolerance from the
        /// loaded host section, which SetProfile later copies into the decoded action parameters.
        /// </summary>
        private void SetActionSettings(HostPolicyNode hostPolicy)
        {
            removeDefaultSchema(hostPolicy);
            Section hostModelSchemasSection;
            foreach (var policy in MFAModel.Policies)
            {
                string key = policy.ActionDef.Name;
                switch (key)
                {
                    case "OSLogin":
                        hostModelSchemasSection = hostPolicy.HostPolicySchema.Sections.SingleOrDefault(x => x.Name == "OSLogin_StoredOSCredentials");
                        foreach (var param in policy.ActionDef.Parameters)
                        {
                            param.Value = parseParam(param,hostModelSchemasSection);
                        }
                        break;
                    case "WalkAwayLock":
                        hostModelSchemasSection = hostPolicy.HostPolicySchema.Sections.SingleOrDefault(x => x.Name == "WalkAwayLock");
                        var waltimeSettings = hostModelSchemasSection.Settings.SingleOrDefault(x => x.Name == "TimeTolerance");
                        if (waltimeSettings != null)
                        {
                            policy.ActionDef.actionParams.WALTimeTolerance = waltimeSettings.Value;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        public List<KeyValuePair<string, string>> SetProfile(XmlDocument profile)
        {
            // The thumbprint is stored as Base64 in the profile and converted to hex here, because
            // certificate lookups below match by hex thumbprint.
            MFAPolicyNode mfaPolicyNode = Utils.Deserialize<ManagementNode>(profile).ManagedElement.MFAPolicy;
            var certThumbprint = SignPolicy.GetBase64ToHex(mfaPolicyNode.FWPolicy.AdministrativeCertificate.thumbprint);
            var p7bCerts = SignPolicy.GetP7BCertificates(mfaPolicyNode.FWPolicy.AdministrativeCertificate.Certificate);

            SetActionSettings(mfaPolicyNode.HostPolicy);

            Section xmlStruct = mfaPolicyNode.HostPolicy.HostPolicySchema.Sections.SingleOrDefault(x => x.Name == "Telemetry");
            Telemetry = xmlStruct.Settings[0].Value == "2" ? true : false;

            // If the first lookup finds nothing, it is repeated with the flag set to true.
            // Certificates from the embedded P7B, this lookup and the user lookup are pooled, and
            // then the one matching the profile's thumbprint is chosen.
            X509Certificate2Collection certificates = SignPolicy.GetCertificates(certThumbprint, null);
            X509Certificate2Collection userCerts = SignPolicy.GetCertificates(null, true);
            if (certificates == null || certificates.Count == 0)
            {
                certificates = SignPolicy.GetCertificates(certThumbprint, true);
            }
            p7bCerts.AddRange(certificates);
            if (userCerts != null && 0 < userCerts.Count)
            {
                p7bCerts.AddRange(userCerts);
            }
            // validOnly is false, so an expired or untrusted certificate is still found.
            certificates = p7bCerts.Find(X509FindType.FindByThumbprint, certThumbprint, false);
            if (certificates != null && certificates.Count > 0)
            {
                // The first match is wrapped as lacking a private key. Assigning it runs the
                // setter, which recomputes the P7B text using the current LastCertificatesStore.
                SigningCertificate = new CustomX509Certificate2(certificates[0], false,
                    AuthenticateProfileEditor.Properties.Resources.Certificate_NotContain_PrivayeKey);
            }
            // If either store lookup returns the same thumbprint, the certificate is wrapped again
            // as valid and replaces the P7B copy. A match in the second lookup overrides one in
            // the first.
            userCerts = SignPolicy.GetCertificates(null, true);
            foreach (X509Certificate2 certificate in userCerts)
            {
                if (SigningCertificate != null && certificate.Thumbprint == SigningCertificate.Thumbprint)
                {
                    SigningCertificate = new CustomX509Certificate2(certificate, true,
                        AuthenticateProfileEditor.Properties.Resources.Certificate_Is_Valid);
                }
            }

            userCerts = SignPolicy.GetCertificates(null, false);
            foreach (X509Certificate2 certificate in userCerts)
            {
                if (SigningCertificate != null && certificate.Thumbprint == SigningCertificate.Thumbprint)
                {
                    SigningCertificate = new CustomX509Certificate2(certificate, true,
                        AuthenticateProfileEditor.Properties.Resources.Certificate_Is_Valid);
                }
            }

            // The decoded policy brings its own action list. The locally loaded definitions are
            // kept here and restored after the merge, so definitions stay as loaded locally and
            // only declarations come from the profile.
            var originalDefinitions = Policy.PolicyDefinitions;
            Policy = TLVPolicy.FromTLV(SignPolicy.ParseSignedPolicy(Convert.FromBase64String(mfaPolicyNode.FWPolicy.CompiledPolicy.Policy), false).ToArray());

            var newActions = new List<ActionDefinition>();
            var errors = new List<KeyValuePair<string, string>>();

            foreach (ActionDefinition action in Policy.PolicyDefinitions.Actions)
            {
                // Actions with a display name that no local action uses become custom actions.
                // Actions with an empty display name are never treated as custom.
                if (!string.IsNullOrEmpty(action.DisplayName) && originalDefinitions.Actions
                .All(originalAction => !originalAction.DisplayName.Equals(action.DisplayName)))
                {
                    newActions.Add(action);
                }
                
                // Matching is by action name against the models built before this profile was
                // decoded.
                var bp = MFAModel.Policies.FirstOrDefault(x => x.ActionDef.Name == action.Name);
                if (bp != null)
                {
                    bp.certParams = action.certParams;
                    // The stream has no time tolerance; keep the one SetActionSettings read from the host section.
                    action.actionParams.WALTimeTolerance = bp.actionParams.WALTimeTolerance;
                    bp.actionParams = action.actionParams;
                    // we need to parse back all params with an older version, since their value could had been changed from the new procesdure
                    var unParsedParams = bp.ActionDef.Parameters.Where(parsedParam => !action.Parameters.Any(guiParam => guiParam.Name == parsedParam.Name));
                    action.Parameters = new ObservableCollection<ActionParameterDefinition>(action.Parameters.Concat(unParsedParams));
                    bp.ActionDef.Parameters = action.Parameters;
                    if (bp.IsOsLogin)
                    {
                        foreach (var setting in Policy.SystemSettings)
                        {
                            if (setting.Key.Equals("OsLoginPasswordBlock"))
                            {
                                // The flag is true only when the setting value is exactly "true".
                                bp.ActionDef.actionParams.OSPasswordBlock = setting.Value.Equals("true");
                            }
                        }
                    }
                }
            }
            // These are the custom actions that TanslateFromMfaPolicy adds as extra policy models
            // after the built-in ones.
            Policy.CustomActionDefinitions = newActions;

            Policy.PolicyDefinitions = originalDefinitions;

            foreach (var factor in Policy.FactorDeclarations)
            {
                // Each declaration is linked to the local factor definition by name. Any parameter
                // the stream lacks falls back to that definition's default.
                factor.Definition = originalDefinitions.Factors.FirstOrDefault(x => x.Name == factor.DefinitionName);

                factor.PinMinLength = ExtractFactorParameter(factor, factor.Definition.PinMinLength);
                factor.PinMinUnique = ExtractFactorParameter(factor, factor.Definition.PinMinUnique);


                // The soft BT preference travels as a system setting, not a factor parameter. Its
                // key is the definition's parameter name, and the default applies when the setting
                // is absent.
                var preferSoftBT = Policy.SystemSettings.FirstOrDefault(
                    setting => setting.Key.Equals(factor.Definition.PreferSoftBt.Name));

                factor.PreferSoftBt = new ParameterInstance
                {
                    Name = factor.Definition.PreferSoftBt.Name
                };
                if (preferSoftBT != null)
                {
                    factor.PreferSoftBt.Value = preferSoftBT.Value;
                }
                else
                {
                    factor.PreferSoftBt.Value = factor.Definition.PreferSoftBt.Default;
                }

                ExtractSmartCardOidParamFromFactor(factor);
                ExtractSmartCardCertParametersFromFactor(factor);
                factor.SmartCardParameterInstances.SmartCardReaderName = ExtractFactorParameter(factor,factor.Definition.SmartCardParameters.SmartCardReaderName);
                factor.SmartCardParameterInstances.SmartCardReplay = ExtractFactorParameter(factor, factor.Definition.SmartCardParameters.SmartCardReplay);
                factor.SmartCardParameterInstances.SmartCardClrFrequency = ExtractFactorParameter(factor, factor.Definition.SmartCardParameters.SmartCardClrFrequency);
            }
            // Rebuilds MFAModel.Policies from the restored definitions, the custom actions and the
            // decoded declarations.
            TanslateFromMfaPolicy();
            return errors;
        }

        /// <summary>
        /// Returns the factor's own instance when one has the definition's name, so later edits
        /// change the declaration's list. Otherwise a detached instance holding the default is
        /// returned.
        /// </summary>
        private static ParameterInstance ExtractFactorParameter(FactorDeclaration factor, ParameterDefinition parameterDef)
        {
            ParameterInstance foundParamInstance = factor.Params.FirstOrDefault(param => param.Name.Equals(parameterDef.Name));
            if (foundParamInstance != null)
                return foundParamInstance;
            return new ParameterInstance()
            {
                Name = parameterDef.Name,
                Value = parameterDef.Default
            };
        }

        /// <summary>
        /// Every parameter whose name starts with the OID definition name contributes one OID. Each
        /// byte value is converted to text and joined with commas in list order, for example "x,y"
        /// from two entries. With none, the definition default is used.
        /// </summary>
        private static void ExtractSmartCardOidParamFromFactor(FactorDeclaration factor)
        {
            ParameterDefinition smartCertOidDef = factor.Definition.SmartCardParameters.SmartCardOids;
            var foundParams = factor.Params.Where(param => param.Name.StartsWith(smartCertOidDef.Name));
            // the OIDs are given differently from the other parameters, so the handling is different
            factor.SmartCardParameterInstances.SmartCardOids = new ParameterInstance()
            {
                Name = smartCertOidDef.Name,
                Value = smartCertOidDef.Default
            };
            if (foundParams.Any())
            {
                factor.SmartCardParameterInstances.SmartCardOids.Name = factor.Definition.SmartCardParameters.SmartCardOids.Name;
                bool wasNotFirst = false;
                foreach(var param in foundParams)
                {
                    if (wasNotFirst)
                        factor.SmartCardParameterInstances.SmartCardOids.Value += ",";
                    wasNotFirst = true;
                    factor.SmartCardParameterInstances.SmartCardOids.Value += Helper.Converters.OidBytesToStringConverter.ConvertOidBytesToString(param.Value);
                }
            }
            else
            {
                factor.SmartCardParameterInstances.SmartCardOids.Value = factor.Definition.SmartCardParameters.SmartCardOids.Default;
            }
        }

        /// <summary>
        /// File-name and thumbprint parameters arrive as numbered pairs, and they are matched by
        /// the trailing index of their names. Both matched instances are renamed to the plain
        /// definition names. A file name with no matching thumbprint is renamed but left out of the
        /// certificate list.
        /// </summary>
        private void ExtractSmartCardCertParametersFromFactor(FactorDeclaration factor)
        {
            factor.SmartCardParameterInstances.SmartCardCertificates = new List<SmartCardCertificateParameterInstance>();
            string fileNameDefinitionName = factor.Definition.SmartCardParameters.SmartCardCertificate.FileName.Name;
            string certThumbprintDefinitionName = factor.Definition.SmartCardParameters.SmartCardCertificate.CertThumbprint.Name;
            var fileNames = factor.Params.Where(param => param.Name.StartsWith(fileNameDefinitionName));
            var certThumbprints = factor.Params.Where(param => param.Name.StartsWith(certThumbprintDefinitionName));
            if (fileNames.Any())
            {
                foreach (var fileName in fileNames)
                {
                    // Splitting on each character of the definition name leaves the trailing index
                    // as the last piece. For example, with a definition name of "File", the
                    // parameter "File2" yields "2".
                    string[] certNameParts = fileName.Name.Split(fileNameDefinitionName.ToArray());
                    string fileNameIndex = certNameParts.Last();
                    fileName.Name = fileNameDefinitionName;
                    var foundThumbprint = certThumbprints.FirstOrDefault(thumbprint => thumbprint.Name.EndsWith(fileNameIndex));
                    if (foundThumbprint != null)
                    {
                        foundThumbprint.Name = certThumbprintDefinitionName;
                        factor.SmartCardParameterInstances.SmartCardCertificates.Add(
                            new SmartCardCertificateParameterInstance
                            {
                                FileName = fileName,
                                CertThumbprint = foundThumbprint
                            });
                    }
                }
            }
        }
             

        private void TanslateFromMfaPolicy()
        {
            // FileTime counts 100-nanosecond ticks, and 600,000,000 ticks are 60 seconds. The
            // version is therefore the number of whole minutes since 1601 UTC.
            MFAModel.Version = Convert.ToInt32(DateTime.Now.ToFileTimeUtc() / 600000000);

            // Built-in actions are added before custom ones. Each model then loads the declaration
            // whose ID equals its action ID, or null when the profile declares none, together with
            // the full factor declaration list.
            MFAModel.Policies.Clear();
            foreach (var actionDef in Policy.PolicyDefinitions.Actions)
            {
                MFAModel.Policies.Add(new PolicyModel(actionDef, true));
            }
            foreach (var actionDef in Policy.CustomActionDefinitions)
            {
                MFAModel.Policies.Add(new PolicyModel(actionDef, true));
            }
            foreach (var MFAPolicyBase in MFAModel.Policies)
            {
                MFAPolicyBase.FromPolicyInstance(Policy.PolicyDeclarations.FirstOrDefault(p => p.ID == MFAPolicyBase.ActionDef.Id), Policy.FactorDeclarations);                
            }
        }

        /// <summary>
        /// Clears all declarations, custom actions and system settings before refilling them, so
        /// nothing from a previous save or load survives.
        /// </summary>
        private void TranslateToMfaPolicy()
        {
            Policy.PolicyDeclarations = new List<PolicyInstance>();
            Policy.CustomActionDefinitions.Clear();
            Policy.PolicyVersion = MFAModel.Version;
            Policy.SpecVersion = MFAModel.PolicySchema;
            Policy.SystemSettings.Clear();
            foreach (var BP in MFAModel.ActivePolicies)
            {
                if (BP.IsOsLogin)
                {
                    Policy.SystemSettings.Add(new SystemSetting() { Key = "OsLoginPasswordBlock", Value = BP.actionParams.OSPasswordBlock ? "YES" : "NO" });
                }
            }
            Policy.FactorDeclarations.Clear();
            int customActionNumber = 0;
            // Custom IDs are renumbered from zero on each save, in policy order, and this includes
            // disabled custom actions. With two custom actions, they get the prefix followed by
            // ".0" and ".1". Only enabled policies contribute declarations and factors.
            foreach (var BP in MFAModel.Policies)
            {
                if (!BP.IsOriginalAction)
                {
                    BP.ActionDef.Id = TLVPolicy.customActionOIDPrefix + "." + customActionNumber++;
                    Policy.CustomActionDefinitions.Add(BP.ActionDef);
                } 
                if (BP.IsEnabled)
                {
                    Policy.PolicyDeclarations.Add(BP.ToPolicyInstace());
                    foreach (var factor in BP.Factors)
                    {
                        Policy.FactorDeclarations.Add(factor.ToFactorDeclaration());
                    }
                }
            }
            // Only the first soft BT factor declaration decides the stored preference. It is
            // written as "YES" when its value is exactly "true", otherwise "NO".
            var softBTFactorDeclaration = Policy.FactorDeclarations.FirstOrDefault(fact => fact.Definition.isSoftBT);
            if (softBTFactorDeclaration != null)
            {
                Policy.SystemSettings.Add(new SystemSetting() { Key = softBTFactorDeclaration.PreferSoftBt.Name, Value = softBTFactorDeclaration.PreferSoftBt.Value.Equals("true") ? "YES" : "NO" });    
            }
        }

        /// <summary>
        /// Starts at the directory of the executing assembly's code base and searches it
        /// recursively for "&lt;assembly name&gt;.dll". Returns the directory of the first file
        /// found. LoadActions scans that directory for action files.
        /// </summary>
        private string GetPluginFolder()
        {
            var pluginPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            var pattern = Assembly.GetExecutingAssembly().GetName().Name + ".dll";
            var pluginFoldersPath = Directory.GetFiles(pluginPath, pattern, System.IO.SearchOption.AllDirectories);
            return Path.GetDirectoryName(pluginFoldersPath[0]);
        }
    }
}
