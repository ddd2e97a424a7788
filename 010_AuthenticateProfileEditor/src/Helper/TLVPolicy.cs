/*
 * Converts an MFA policy model to and from a nested tag-length-value byte encoding whose tags are
 * offsets from 0x7B80. FromTLV decodes the top-level record and hands each nested value to the
 * private Parse method for that level: definitions, factor definitions and their parameters,
 * declarations, factor sets, factor instances, continuous settings and system settings. Each
 * private Parse method throws on a tag it does not expect. The public ToTLV walks the model the
 * other way through ToTLV overloads, each filling a TlvDictionary and returning its bytes.
 * Definitions are written before declarations, and reading depends on that order because a factor
 * declaration resolves its definition by name among factor definitions already parsed.
 */
using AuthenticateProfileEditor.Helper;
using AuthenticateProfileEditor.Helper.Converters;
using AuthenticateProfileEditor.Model;
using ProfileEditorCommons;
using System;
using System.Collections.Generic;
using System.Linq;

using static AuthenticateProfileEditor.Helper.TlvDictionary;

namespace AuthenticateProfileEditor.Helper
{
    public static class TLVPolicy
    {
        /// <summary>
        /// Every tag is BASE plus an offset, and the offsets are not declared in numeric order:
        /// action-definition fields use 18, 19 and 56–64, while policy actions use 20. A new tag
        /// must take an offset not already in use, and the offsets in use stay below the
        /// LAST_VALID_TAG offset of 127.
        /// </summary>
        private const short BASE = 0x7B80;
        public const short POLICY_ID = BASE + 1;
        public const short POLICY_VERSION = BASE + 2;
        public const short SPEC_VERSION = BASE + 3;
        public const short POLICY_DATE = BASE + 4;

        /// <summary>
        /// POLICY_DEFINITION and POLICY_DECLERATION are containers, and their values are themselves
        /// TLV streams of the tags declared below.
        /// </summary>
        public const short POLICY_DEFINITION = BASE + 5;
        public const short POLICY_DECLERATION = BASE + 6;

        public const short PARAMETER_NAME = BASE + 7;
        public const short PARAMETER_ISENROLLMENT = BASE + 8;
        public const short PARAMETER_TYPE = BASE + 9;
        public const short PARAMETER_DEFAULT = BASE + 10;
        public const short PARAMETER_MAX = BASE + 11;
        public const short PARAMETER_MIN = BASE + 12;

        public const short FACTOR_DEFINITION_NAME = BASE + 13;
        public const short FACTOR_DEFINITION_UI = BASE + 14; //AuthenticateComponent.v4 _ALERT _CONTINUOUS _CONTINUOUS_ALERT
        public const short FACTOR_DEFINITION_ISCONTINUOUS = BASE + 15;
        public const short FACTOR_DEFINITION_ISHARDENED = BASE + 16;
        public const short FACTOR_PARAMETERS = BASE + 17; //Zero or more paramter definitions

        public const short ACTION_DEFINITION_NAME = BASE + 18;
        public const short ACTION_POLICY_ID = BASE + 19;

        /// <summary>
        /// These action-definition tags are written only when certificate management is on. The
        /// caching time travels in seconds, while the model holds it in minutes.
        /// </summary>
        public const short ACTION_DEFINITION_AUTHENTICATION_CACHING_TIME = BASE + 56;
        public const short ACTION_DEFINITION_CERTIFICATE_TEMPLATE_NAME = BASE + 57;
        public const short ACTION_DEFINITION_OID = BASE + 58;
        public const short ACTION_DEFINITION_CA_URL = BASE + 59;
        public const short ACTION_DEFINITION_ATTENDED_ENROLLMENT = BASE + 60;
        public const short ACTION_DEFINITION_DESCRIPTION = BASE + 61;
        public const short ACTION_DEFINITION_DISPLAY_NAME = BASE + 62;
        public const short ACTION_DEFINITION_IS_MANAGED = BASE + 63;
        public const short ACTION_DEFINITION_WEB_SERVER = BASE + 64;

        /// <summary>
        /// These tags may repeat inside a POLICY_DEFINITION value, one occurrence per action or
        /// factor definition.
        /// </summary>
        public const short POLICY_ACTIONS = BASE + 20;
        public const short POLICY_FACTORS = BASE + 21; //Zero or more factor definitions

        public const short PARAMETER_INSTANCE_NAME = BASE + 22;
        public const short PARAMETER_INSTANCE_VALUE = BASE + 23;

        public const short FACTOR_INSTANCE_NAME = BASE + 24;
        public const short FACTOR_INSTANCE_CONDITION = BASE + 25;
        public const short FACTOR_INSTANCE_PARAMS = BASE + 26; //Zero or more instance parameters

        public const short CONTINUOUS_ISFORCE = BASE + 27;
        public const short CONTINUOUS_DISCONNECT = BASE + 28;
        public const short CONTINUOUS_RECONNECT = BASE + 29;

        /// <summary>
        /// A factor set holds repeated FACTORSET_INSTANCES records and one FACTORSET_CONTINUOUS
        /// record, which nests the CONTINUOUS_* tags.
        /// </summary>
        public const short FACTORSET_INSTANCES = BASE + 30;
        public const short FACTORSET_CONTINUOUS = BASE + 31;

        public const short POLICY_INSTANCE_ID = BASE + 32;
        public const short POLICY_INSTANCE_FACTORS = BASE + 33; //Zero or more factor settings

        public const short FACTOR_DECLARATION_NAME = BASE + 34;
        public const short FACTOR_DECLARATION_DEFNAME = BASE + 35;
        public const short FACTOR_DECLARATION_PARAMS = BASE + 36;

        public const short POLICY_DECLARATION_DECS = BASE + 37;
        public const short POLICY_DECLARATION_INSTANCES = BASE + 38;

        public const short FACTOR_DEFINITION_TYPE = BASE + 39; // AuthenticateComponent.v4 _UNKNOWN _SOFTWARE _REQ_HARDWARE _OPT_HARDWARE
        public const short FORMAT_VERSION = BASE + 40;
        public const short MINIMAL_FORMAT_VERSION = BASE + 41;

        /// <summary>
        /// POLICY_SYSTEM_SETTINGS wraps repeated POLICY_SYSTEM_SETTING records, and each of those
        /// holds one KEY and one VALUE tag.
        /// </summary>
        public const short POLICY_SYSTEM_SETTINGS = BASE + 42;
        public const short POLICY_SYSTEM_SETTING = BASE + 43;
        public const short POLICY_SYSTEM_SETTING_KEY = BASE + 44;
        public const short POLICY_SYSTEM_SETTING_VALUE = BASE + 45;

        /// <summary>
        /// FromTLV compares these schema version tags against fixedMajorVersion and
        /// fixedMinorVersion, while ToTLV always writes the fixed values rather than the values it
        /// read.
        /// </summary>
        public const short POLICY_SCEHMA_MAJOR_VERSION = BASE + 80;
        public const short POLICY_SCEHMA_MINOR_VERSION = BASE + 81;

        private const short LAST_VALID_TAG = BASE + 127;

        /// <summary>
        /// Schema version 1.0 is both the highest version FromTLV accepts and the version ToTLV
        /// stamps. A stream with a newer major, or with the same major and a newer minor, is
        /// rejected by versionComparator.
        /// </summary>
        private const int fixedMajorVersion = 1;
        private const int fixedMinorVersion = 0;

        /// <summary>
        /// Builds one ActionDefinition from a POLICY_ACTIONS value by applying each tag in stream
        /// order to a fresh object. When a tag repeats, the later value overwrites the earlier one.
        /// </summary>
        private static ActionDefinition ParsePolicyActionDefin(byte[] data)
        {
            List<TagVsValue> tagValues = TlvDictionary.DeSerializeToTlvDictionaryWithTags(data);

            ActionDefinition result = new ActionDefinition();

            foreach (TagVsValue tv in tagValues)
            {
                switch (tv.Tag)
                {
                    case ACTION_DEFINITION_NAME:
                        result.Name = TlvDictionary.convertToString(tv.Value);
                        // A name such as "Unattended_X" is stored as "X" and turns on unattended
                        // enrollment. The prefix itself becomes a boolean parameter named
                        // UNATTENDED with the value "true".
                        if (!String.IsNullOrEmpty(result.Name) && result.Name.StartsWith(UNATTENDED))
                        {
                            result.Name = result.Name.Substring(UNATTENDED.Length);
                            // This depends on tag order. An ACTION_DEFINITION_ATTENDED_ENROLLMENT
                            // tag that comes later in the same record overwrites this false value.
                            result.certParams.AttendedCertificateValue = false;
                            result.Parameters.Add(new ActionParameterDefinition { Name = UNATTENDED, Type = TypeOptions.BOOL, Value = "true", DisplayName = UNATTENDED_DISPLAY_NAME, Description = UNATTENDED_DISCRIPRTION });
                        }
                        break;
                    case ACTION_POLICY_ID:
                        result.Id = TlvDictionary.convertToString(tv.Value);
                        break;
                    case ACTION_DEFINITION_DISPLAY_NAME:
                        result.DisplayName = TlvDictionary.convertToString(tv.Value);
                        break;
                    case ACTION_DEFINITION_AUTHENTICATION_CACHING_TIME:
                        // The caching time is converted from seconds on the wire to minutes in the
                        // model by integer division, so 150 seconds becomes 2 minutes and the
                        // remaining 30 seconds are lost.
                        result.certParams.AuthenticateCacheTimeValue = (short)(TlvDictionary.convertToInt(tv.Value) / 60);
                        // The presence of the caching-time tag alone marks the action as
                        // certificate-managed. This matches ToTLV(ActionDefinition), which writes
                        // the tag only when management is on.
                        result.certParams.ActionCertificateManagement = true; 
                        break;
                    case ACTION_DEFINITION_CERTIFICATE_TEMPLATE_NAME:
                        result.certParams.TemplateCertificateName = TlvDictionary.convertToString(tv.Value);
                        break;
                    case ACTION_DEFINITION_CA_URL:
                        result.certParams.CAurlValue = TlvDictionary.convertToString(tv.Value);
                        break;
                    case ACTION_DEFINITION_ATTENDED_ENROLLMENT:
                        result.certParams.AttendedCertificateValue = TlvDictionary.convertToBool(tv.Value);
                        break;
                    case ACTION_DEFINITION_DESCRIPTION:
                        result.Description = TlvDictionary.convertToString(tv.Value);
                        break;
                    case ACTION_DEFINITION_IS_MANAGED:
                        result.certParams.AuthenticateManagesCertificates = TlvDictionary.convertToBool(tv.Value);
                        break;
                    case ACTION_DEFINITION_WEB_SERVER:
                        result.certParams.CertificateWebServerValue = TlvDictionary.convertToString(tv.Value);
                        break;
                    default:
                        throw new Exception("Invalid Action Definition tag");
                }
            }
            return result;
        }

        /// <summary>
        /// Builds one FactorDefinition from a POLICY_FACTORS value. Each FACTOR_PARAMETERS
        /// occurrence is a separate nested parameter-definition record that is parsed and added to
        /// the parameter list.
        /// </summary>
        private static FactorDefinition ParsePolicyFactorDefin(byte[] data)
        {
            List<TagVsValue> tagValues = TlvDictionary.DeSerializeToTlvDictionaryWithTags(data);

            FactorDefinition result = new FactorDefinition();

            foreach (TagVsValue tv in tagValues)
            {
                switch (tv.Tag)
                {
                    case FACTOR_DEFINITION_NAME:
                        result.Name = TlvDictionary.convertToString(tv.Value);
                        break;
                    case FACTOR_DEFINITION_UI:
                        // ToTLV(FactorDefinition) writes the UI and security type as upper-cased
                        // enum names, and MFAPolicy.GetUIOptions and GetSecurityType map those
                        // strings back.
                        result.UI = MFAPolicy.GetUIOptions(TlvDictionary.convertToString(tv.Value));
                        break;
                    case FACTOR_DEFINITION_ISCONTINUOUS:
                        result.IsContinuous = TlvDictionary.convertToBool(tv.Value);
                        break;
                    case FACTOR_DEFINITION_ISHARDENED:
                        result.IsHardened = TlvDictionary.convertToBool(tv.Value);
                        break;
                    case FACTOR_PARAMETERS:
                        // The collection returned by AddUnique replaces the field, so the
                        // assignment must stay.
                        result.Parameters = MFAPolicy.AddUnique(result.Parameters, ParseFactorParamDefin(tv.Value));
                        break;
                    case FACTOR_DEFINITION_TYPE:
                        result.FactorSecurityType = MFAPolicy.GetSecurityType(TlvDictionary.convertToString(tv.Value));
                        break;
                    default:
                        throw new Exception("Invalid Factor Definition tag");
                }
            }

            return result;
        }

        /// <summary>
        /// Decodes one POLICY_SYSTEM_SETTING record into a key and value pair.
        /// </summary>
        private static SystemSetting ParseSystemSettingDefinition(byte[] data)
        {
            SystemSetting result = new SystemSetting();

            List<TagVsValue> tagValues = TlvDictionary.DeSerializeToTlvDictionaryWithTags(data);

            foreach (TagVsValue tv in tagValues)
            {
                switch (tv.Tag)
                {
                    case POLICY_SYSTEM_SETTING_KEY:
                        result.Key = TlvDictionary.convertToString(tv.Value);
                        break;
                    case POLICY_SYSTEM_SETTING_VALUE:
                        //Old versions had 'Yes' and 'No'.  BOOL displays True and False.
                        var strValue = TlvDictionary.convertToString(tv.Value);
                        // Null or empty values become string.Empty. "Yes" and "No", in any case,
                        // become "true" and "false", and any other text such as "30" is kept
                        // unchanged.
                        result.Value = string.IsNullOrEmpty(strValue) ? 
                            string.Empty : 
                            strValue.Equals("Yes", StringComparison.CurrentCultureIgnoreCase) ? 
                                "true" : strValue.Equals("No", StringComparison.CurrentCultureIgnoreCase) ? "false" : strValue;
                        break;
                    default:
                        throw new Exception("Invalid System Setting Tag");
                }
            }

            return result;
        }

        /// <summary>
        /// Decodes one FACTOR_PARAMETERS record. The type comes back as a string that
        /// MFAPolicy.GetTypeOptions maps, and Max and Min are read as ints.
        /// </summary>
        private static ParameterDefinition ParseFactorParamDefin(byte[] data)
        {
            List<TagVsValue> tagValues = TlvDictionary.DeSerializeToTlvDictionaryWithTags(data);

            ParameterDefinition result = new ParameterDefinition();

            foreach (TagVsValue tv in tagValues)
            {
                switch (tv.Tag)
                {
                    case PARAMETER_NAME:
                        result.Name = TlvDictionary.convertToString(tv.Value);
                        break;
                    case PARAMETER_ISENROLLMENT:
                        result.IsEnrollment = TlvDictionary.convertToBool(tv.Value);
                        break;
                    case PARAMETER_TYPE:
                        result.Type = MFAPolicy.GetTypeOptions(TlvDictionary.convertToString(tv.Value));
                        break;
                    case PARAMETER_DEFAULT:
                        result.Default = TlvDictionary.convertToString(tv.Value);
                        break;
                    case PARAMETER_MAX:
                        result.Max = TlvDictionary.convertToInt(tv.Value);
                        break;
                    case PARAMETER_MIN:
                        result.Min = TlvDictionary.convertToInt(tv.Value);
                        break;
                    default:
                        throw new Exception("Invalid Parameter Definition tag");
                }
            }
            return result;
        }

        /// <summary>
        /// The defs argument must already hold the parsed factor definitions, because
        /// FACTOR_DECLARATION_DEFNAME is resolved against it rather than stored as text.
        /// </summary>
        private static FactorDeclaration ParseFactorDecl(byte[] data, List<FactorDefinition> defs)
        {
            List<TagVsValue> tagValues = TlvDictionary.DeSerializeToTlvDictionaryWithTags(data);

            FactorDeclaration result = new FactorDeclaration();

            foreach (TagVsValue tv in tagValues)
            {
                switch (tv.Tag)
                {
                    case FACTOR_DECLARATION_NAME:
                        result.Name = TlvDictionary.convertToString(tv.Value);
                        break;
                    case FACTOR_DECLARATION_DEFNAME:
                        // The lookup uses exact, case-sensitive name equality and takes the first
                        // match. A name that matches none of the definitions throws the same
                        // exception as an unknown tag.
                        FactorDefinition d = defs.FirstOrDefault(x => x.Name == TlvDictionary.convertToString(tv.Value));
                        if (d == null) // this is an issue
                        {
                            throw new Exception("Invalid Factor Declaration tag");
                        }
                        result.Definition = d;
                        break;
                    case FACTOR_DECLARATION_PARAMS:
                        // Each FACTOR_DECLARATION_PARAMS occurrence is one name/value record.
                        // Indexed smart-card parameters such as suffixed OID or certificate
                        // entries are read here as separate plain parameter instances.
                        result.Params = MFAPolicy.AddUnique(result.Params, ParseParameterInstance(tv.Value));
                        break;
                    default:
                        throw new Exception("Invalid Factor Declaration tag");
                }
            }
            return result;
        }

        /// <summary>
        /// Decodes one POLICY_DECLARATION_INSTANCES record: an ID plus any number of factor sets,
        /// one per POLICY_INSTANCE_FACTORS tag.
        /// </summary>
        private static PolicyInstance ParsePolicyDecl(byte[] data)
        {
            List<TagVsValue> tagValues = TlvDictionary.DeSerializeToTlvDictionaryWithTags(data);

            PolicyInstance result = new PolicyInstance();

            foreach (TagVsValue tv in tagValues)
            {
                switch (tv.Tag)
                {
                    case POLICY_INSTANCE_ID:
                        result.ID = TlvDictionary.convertToString(tv.Value);
                        break;
                    case POLICY_INSTANCE_FACTORS:
                        result.FactorSets = MFAPolicy.AddUnique(result.FactorSets, ParsePolicyInstances(tv.Value));
                        break;
                    default:
                        throw new Exception("Invalid Policy Instance tag");
                }
            }
            return result;
        }

        /// <summary>
        /// Decodes one factor set. Instances accumulate from repeated tags, and the continuous
        /// record is applied directly to the same FactorSet.
        /// </summary>
        private static FactorSet ParsePolicyInstances(byte[] data)
        {
            List<TagVsValue> tagValues = TlvDictionary.DeSerializeToTlvDictionaryWithTags(data);

            FactorSet result = new FactorSet();

            foreach (TagVsValue tv in tagValues)
            {
                switch (tv.Tag)
                {
                    case FACTORSET_INSTANCES:
                        result.Instances = MFAPolicy.AddUnique(result.Instances, ParseFactorSettingInstance(tv.Value));
                        break;
                    case FACTORSET_CONTINUOUS:
                        ParseContinuous(ref result, tv.Value);
                        break;
                    default:
                        throw new Exception("Invalid Factor Settings tag");
                }
            }
            return result;
        }

        /// <summary>
        /// Decodes one factor instance: its name, its condition flag and zero or more parameter
        /// instances.
        /// </summary>
        private static FactorInstance ParseFactorSettingInstance(byte[] data)
        {
            List<TagVsValue> tagValues = TlvDictionary.DeSerializeToTlvDictionaryWithTags(data);

            FactorInstance result = new FactorInstance();

            foreach (TagVsValue tv in tagValues)
            {
                switch (tv.Tag)
                {
                    case FACTOR_INSTANCE_NAME:
                        result.Name = TlvDictionary.convertToString(tv.Value);
                        break;
                    case FACTOR_INSTANCE_CONDITION:
                        result.IsCondition = TlvDictionary.convertToBool(tv.Value);
                        break;
                    case FACTOR_INSTANCE_PARAMS:
                        result.Params = MFAPolicy.AddUnique(result.Params, ParseParameterInstance(tv.Value));
                        break;
                    default:
                        throw new Exception("Invalid Factor Instance tag");
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the continuous settings into the given FactorSet. The disconnect and reconnect
        /// checks are read as longs, which matches the long-typed values ToTLV(FactorSet) writes.
        /// </summary>
        private static void ParseContinuous(ref FactorSet setting, byte[] data)
        {
            List<TagVsValue> tagValues = TlvDictionary.DeSerializeToTlvDictionaryWithTags(data);

            foreach (TagVsValue tv in tagValues)
            {
                switch (tv.Tag)
                {
                    case CONTINUOUS_ISFORCE:
                        setting.IsForceContinuous = TlvDictionary.convertToBool(tv.Value);
                        break;
                    case CONTINUOUS_DISCONNECT:
                        setting.ContinuousDisconnectCheck = TlvDictionary.convertToLong(tv.Value);
                        break;
                    case CONTINUOUS_RECONNECT:
                        setting.ContinuousReconnectCheck = TlvDictionary.convertToLong(tv.Value);
                        break;
                    default:
                        throw new Exception("Invalid Continuous tag");
                }
            }
        }

        /// <summary>
        /// Decodes the innermost record, a name/value pair used by both factor declarations and
        /// factor instances.
        /// </summary>
        private static ParameterInstance ParseParameterInstance(byte[] data)
        {
            var tagValues = TlvDictionary.DeSerializeToTlvDictionaryWithTags(data);
            var result = new ParameterInstance();

            foreach (TagVsValue tv in tagValues)
            {
                switch (tv.Tag)
                {
                    case PARAMETER_INSTANCE_NAME:
                        result.Name = TlvDictionary.convertToString(tv.Value);
                        break;
                    case PARAMETER_INSTANCE_VALUE:
                        result.Value = TlvDictionary.convertToString(tv.Value);
                        break;
                    default:
                        throw new Exception("Invalid Parameter Instance tag");
                }
            }
            return result;
        }

        /// <summary>
        /// Serializes one action definition. The name, ID and display name are always written,
        /// while the description and the certificate fields are written only when they have
        /// content.
        /// </summary>
        private static byte[] ToTLV(ActionDefinition def)
        {
            TlvDictionary tlv = new TlvDictionary();
            // The name is written exactly as stored. When ParsePolicyActionDefin stripped an
            // "Unattended_" prefix, that prefix is not restored here.
            tlv.AddToDictionary(ACTION_DEFINITION_NAME, def.Name);
            tlv.AddToDictionary(ACTION_POLICY_ID, def.Id);
            tlv.AddToDictionary(ACTION_DEFINITION_DISPLAY_NAME, def.DisplayName);
            if (!string.IsNullOrEmpty(def.Description))
            {
                tlv.AddToDictionary(ACTION_DEFINITION_DESCRIPTION, def.Description);
            }

            // Certificate fields are emitted only when management is on, so a parsed action keeps
            // management on exactly when the caching-time tag was present.
            if (def.certParams.ActionCertificateManagement)
            {
                // The model stores minutes and the wire carries seconds, so 2 minutes is written
                // as 120.
                int cacheTimeValue = def.certParams.AuthenticateCacheTimeValue * 60;
                tlv.AddToDictionary(ACTION_DEFINITION_AUTHENTICATION_CACHING_TIME, cacheTimeValue);

                if (!string.IsNullOrEmpty(def.certParams.TemplateCertificateName))
                {
                    tlv.AddToDictionary(ACTION_DEFINITION_CERTIFICATE_TEMPLATE_NAME, def.certParams.TemplateCertificateName);
                }

                if (!string.IsNullOrEmpty(def.certParams.CAurlValue))
                {
                    tlv.AddToDictionary(ACTION_DEFINITION_CA_URL, def.certParams.CAurlValue);
                }

                if (!string.IsNullOrEmpty(def.certParams.CertificateWebServerValue))
                {
                    tlv.AddToDictionary(ACTION_DEFINITION_WEB_SERVER, def.certParams.CertificateWebServerValue);
                }

                // The two flags are written whenever management is on. The three string fields
                // above are skipped when null or empty.
                tlv.AddToDictionary(ACTION_DEFINITION_ATTENDED_ENROLLMENT, def.certParams.AttendedCertificateValue);
                tlv.AddToDictionary(ACTION_DEFINITION_IS_MANAGED, def.certParams.AuthenticateManagesCertificates);
            }
            return tlv.Dictionary;
        }

        /// <summary>
        /// Returns the TlvDictionary rather than bytes so that ToTLV(MFAPolicy) can append
        /// FACTOR_PARAMETERS entries before taking the final Dictionary.
        /// </summary>
        private static TlvDictionary ToTLV(FactorDefinition factor)
        {
            var factorDefTLV = new TlvDictionary();
            factorDefTLV.AddToDictionary(FACTOR_DEFINITION_NAME, factor.Name);
            // Enum names are upper-cased invariantly, so the Parse side must map upper-case text
            // back to the enum value.
            factorDefTLV.AddToDictionary(FACTOR_DEFINITION_UI, factor.UI.ToString().ToUpperInvariant());
            factorDefTLV.AddToDictionary(FACTOR_DEFINITION_TYPE, factor.FactorSecurityType.ToString().ToUpperInvariant());
            factorDefTLV.AddToDictionary(FACTOR_DEFINITION_ISCONTINUOUS, factor.IsContinuous);
            factorDefTLV.AddToDictionary(FACTOR_DEFINITION_ISHARDENED, factor.IsHardened);
            return factorDefTLV;
        }

        /// <summary>
        /// Appends the four PIN-related parameter definitions, each as its own FACTOR_PARAMETERS
        /// record.
        /// </summary>
        private static void addPTDFactorParameters(TlvDictionary factorDefTLV, FactorDefinition factor)
        {
            factorDefTLV.AddToDictionary(FACTOR_PARAMETERS, ToTLV(factor.PinMinLength));
            factorDefTLV.AddToDictionary(FACTOR_PARAMETERS, ToTLV(factor.PinMinUnique));
            factorDefTLV.AddToDictionary(FACTOR_PARAMETERS, ToTLV(factor.PinAppletId));
            factorDefTLV.AddToDictionary(FACTOR_PARAMETERS, ToTLV(factor.PinCacheTimeout));
        }

        /// <summary>
        /// Writes numCerts pairs of file-name and thumbprint parameter definitions. For each index
        /// it temporarily renames the shared template parameters with the index as a suffix and
        /// serializes them immediately. With base names "F" and "T" and numCerts 2, it writes F0,
        /// T0, F1 and T1.
        /// </summary>
        private static void addSmartCardCertificateParameters(TlvDictionary factorDefTLV, FactorDefinition factor, int numCerts)
        {
            var baseFileNameString = factor.SmartCardParameters.SmartCardCertificate.FileName.Name;
            var baseCertThumbprintString = factor.SmartCardParameters.SmartCardCertificate.CertThumbprint.Name;
            for (var i = 0; i < numCerts; ++i)
            {
                // The index is appended to the saved base name, not to the current name, so the
                // suffixes do not pile up as in "F01".
                factor.SmartCardParameters.SmartCardCertificate.FileName.Name = baseFileNameString + i;
                factor.SmartCardParameters.SmartCardCertificate.CertThumbprint.Name = baseCertThumbprintString + i;
                factorDefTLV.AddToDictionary(FACTOR_PARAMETERS, ToTLV(
                    factor.SmartCardParameters.SmartCardCertificate.FileName));
                factorDefTLV.AddToDictionary(FACTOR_PARAMETERS, ToTLV(
                    factor.SmartCardParameters.SmartCardCertificate.CertThumbprint));
            }
            // The base names are restored so the model is left unchanged and a later serialization
            // starts from the same template.
            factor.SmartCardParameters.SmartCardCertificate.FileName.Name = baseFileNameString;
            factor.SmartCardParameters.SmartCardCertificate.CertThumbprint.Name = baseCertThumbprintString;
        }

        /// <summary>
        /// Writes numOids copies of the OID parameter definition named base0 through
        /// base(numOids-1), using the same rename, serialize and restore pattern as the certificate
        /// parameters.
        /// </summary>
        private static void addSmartCardOidParameters(TlvDictionary factorDefTLV, FactorDefinition factor, int numOids)
        {
            var baseNameString = factor.SmartCardParameters.SmartCardOids.Name;
            for (var i = 0; i < numOids; ++i)
            {
                factor.SmartCardParameters.SmartCardOids.Name = baseNameString + i;
                factorDefTLV.AddToDictionary(FACTOR_PARAMETERS, ToTLV(factor.SmartCardParameters.SmartCardOids));
            }
            factor.SmartCardParameters.SmartCardOids.Name = baseNameString;
        }

        /// <summary>
        /// These three smart-card parameter definitions are written once per factor, regardless of
        /// how many certificates or OIDs there are.
        /// </summary>
        private static void addSmartCardConstantParameters(TlvDictionary factorDefTLV, FactorDefinition factor)
        {
            factorDefTLV.AddToDictionary(FACTOR_PARAMETERS, ToTLV(factor.SmartCardParameters.SmartCardReaderName));
            factorDefTLV.AddToDictionary(FACTOR_PARAMETERS, ToTLV(factor.SmartCardParameters.SmartCardReplay));
            factorDefTLV.AddToDictionary(FACTOR_PARAMETERS, ToTLV(factor.SmartCardParameters.SmartCardClrFrequency));
        }

        /// <summary>
        /// All six fields are always written, even when Default is empty or Max and Min are zero.
        /// The type is written as the upper-cased enum name.
        /// </summary>
        private static byte[] ToTLV(ParameterDefinition param)
        {
            var tlv = new TlvDictionary();

            tlv.AddToDictionary(PARAMETER_NAME, param.Name);
            tlv.AddToDictionary(PARAMETER_ISENROLLMENT, param.IsEnrollment);
            tlv.AddToDictionary(PARAMETER_TYPE, param.Type.ToString().ToUpperInvariant());
            tlv.AddToDictionary(PARAMETER_DEFAULT, param.Default);
            tlv.AddToDictionary(PARAMETER_MAX, param.Max);
            tlv.AddToDictionary(PARAMETER_MIN, param.Min);

            return tlv.Dictionary;
        }

        /// <summary>
        /// Serializes one factor declaration. The definition is written by name, and the parameter
        /// records written depend on whether that definition is PTD, smart card, or both.
        /// </summary>
        private static byte[] ToTLV(FactorDeclaration decl)
        {
            var tlv = new TlvDictionary();

            tlv.AddToDictionary(FACTOR_DECLARATION_NAME, decl.Name);
            tlv.AddToDictionary(FACTOR_DECLARATION_DEFNAME, decl.DefinitionName);

            if (decl.Definition.isPTD)
            {
                tlv.AddToDictionary(FACTOR_DECLARATION_PARAMS, ToTLV(decl.PinMinLength));
                tlv.AddToDictionary(FACTOR_DECLARATION_PARAMS, ToTLV(decl.PinMinUnique));
            }

            if (decl.Definition.isSmartCard)
            {
                tlv.AddToDictionary(FACTOR_DECLARATION_PARAMS, ToTLV(decl.SmartCardParameterInstances.SmartCardReaderName));
                tlv.AddToDictionary(FACTOR_DECLARATION_PARAMS, ToTLV(decl.SmartCardParameterInstances.SmartCardReplay));
                tlv.AddToDictionary(FACTOR_DECLARATION_PARAMS, ToTLV(decl.SmartCardParameterInstances.SmartCardClrFrequency));
                // A non-empty comma-separated OID list expands into one parameter instance per
                // element. "a,b" with base name N yields N0 holding a converted and N1 holding b
                // converted. The count matches the commas + 1 that ToTLV(MFAPolicy) uses for the
                // definition side.
                if (!String.IsNullOrEmpty(decl.SmartCardParameterInstances.SmartCardOids.Value))
                {
                    var ctr = 0;
                    var baseName = decl.SmartCardParameterInstances.SmartCardOids.Name;
                    var baseValue = decl.SmartCardParameterInstances.SmartCardOids.Value;
                    foreach (var oidVal in baseValue.Split(','))
                    {
                        decl.SmartCardParameterInstances.SmartCardOids.Name = baseName + ctr;
                        // Each OID string is turned into the form that
                        // OidBytesToStringConverter.ConvertOidToBytesAsString produces before it
                        // is written. The model itself keeps the original list, which is restored
                        // below.
                        decl.SmartCardParameterInstances.SmartCardOids.Value = OidBytesToStringConverter.ConvertOidToBytesAsString(oidVal);
                        tlv.AddToDictionary(FACTOR_DECLARATION_PARAMS, ToTLV(decl.SmartCardParameterInstances.SmartCardOids));
                        ctr++;
                    }
                    // The name and value are restored so the declaration still holds the base name
                    // and the unconverted comma-separated list after serialization.
                    decl.SmartCardParameterInstances.SmartCardOids.Name = baseName;
                    decl.SmartCardParameterInstances.SmartCardOids.Value = baseValue;
                }
                var certNameCounter = 0;
                // Each certificate gets its own index suffix, starting at 0 in list order. The
                // names are restored immediately after each pair is written.
                foreach (var smartCardCert in decl.SmartCardParameterInstances.SmartCardCertificates)
                {
                    var baseFileNameString = smartCardCert.FileName.Name;
                    var baseCertThumbprintString = smartCardCert.CertThumbprint.Name;
                    smartCardCert.FileName.Name = baseFileNameString + certNameCounter;
                    smartCardCert.CertThumbprint.Name = baseCertThumbprintString + certNameCounter;
                    tlv.AddToDictionary(FACTOR_DECLARATION_PARAMS, ToTLV(smartCardCert.FileName));
                    tlv.AddToDictionary(FACTOR_DECLARATION_PARAMS, ToTLV(smartCardCert.CertThumbprint));
                    smartCardCert.FileName.Name = baseFileNameString;
                    smartCardCert.CertThumbprint.Name = baseCertThumbprintString;
                    certNameCounter++;
                }
            }
            return tlv.Dictionary;
        }

        /// <summary>
        /// A null FactorSets collection is treated as empty, so only the ID is written.
        /// </summary>
        private static byte[] ToTLV(PolicyInstance decl)
        {
            var tlv = new TlvDictionary();
            tlv.AddToDictionary(POLICY_INSTANCE_ID, decl.ID);
            foreach (var factorSet in decl.FactorSets ?? Enumerable.Empty<FactorSet>())
            {
                tlv.AddToDictionary(POLICY_INSTANCE_FACTORS, ToTLV(factorSet));
            }
            return tlv.Dictionary;
        }

        /// <summary>
        /// The key and value are written as strings. Reading maps old "Yes" and "No" values to
        /// "true" and "false".
        /// </summary>
        private static byte[] ToTLV(SystemSetting setting)
        {
            var tlv = new TlvDictionary();
            tlv.AddToDictionary(POLICY_SYSTEM_SETTING_KEY, setting.Key);
            tlv.AddToDictionary(POLICY_SYSTEM_SETTING_VALUE, setting.Value);
            return tlv.Dictionary;
        }

        /// <summary>
        /// Instances are written first. The continuous record is always written, even when it holds
        /// only default values, so every serialized factor set carries one FACTORSET_CONTINUOUS
        /// entry.
        /// </summary>
        private static byte[] ToTLV(FactorSet param)
        {
            var tlv = new TlvDictionary();

            foreach (var instance in param.Instances ?? Enumerable.Empty<FactorInstance>())
            {
                tlv.AddToDictionary(FACTORSET_INSTANCES, ToTLV(instance));
            }

            var continuousTlv = new TlvDictionary();
            continuousTlv.AddToDictionary(CONTINUOUS_ISFORCE, param.IsForceContinuous);
            continuousTlv.AddToDictionary(CONTINUOUS_DISCONNECT, param.ContinuousDisconnectCheck);
            continuousTlv.AddToDictionary(CONTINUOUS_RECONNECT, param.ContinuousReconnectCheck);
            tlv.AddToDictionary(FACTORSET_CONTINUOUS, continuousTlv.Dictionary);

            return tlv.Dictionary;
        }

        /// <summary>
        /// The condition flag is always written. A null Params collection produces no
        /// FACTOR_INSTANCE_PARAMS entries.
        /// </summary>
        private static byte[] ToTLV(FactorInstance inst)
        {
            var tlv = new TlvDictionary();

            tlv.AddToDictionary(FACTOR_INSTANCE_NAME, inst.Name);
            tlv.AddToDictionary(FACTOR_INSTANCE_CONDITION, inst.IsCondition);
            foreach (var instParam in inst.Params ?? Enumerable.Empty<ParameterInstance>())
            {
                tlv.AddToDictionary(FACTOR_INSTANCE_PARAMS, ToTLV(instParam));
            }

            return tlv.Dictionary;
        }

        private static byte[] ToTLV(ParameterInstance instParam)
        {
            var tlv = new TlvDictionary();

            tlv.AddToDictionary(PARAMETER_INSTANCE_NAME, instParam.Name);
            tlv.AddToDictionary(PARAMETER_INSTANCE_VALUE, instParam.Value);

            return tlv.Dictionary;
        }
        /// <summary>
        /// ParsePolicyActionDefin uses the display name and description below for the parameter it
        /// adds when an action name carries the UNATTENDED prefix.
        /// </summary>
        public static string UNATTENDED_DISPLAY_NAME  = "Do not require user input when installing the VPN certificate";
        public static string UNATTENDED_DISCRIPRTION = "When selected, the VPN certificate on the host will be created without requiring user interaction.";
        /// <summary>
        /// This is both the action-name prefix removed on parse and the name of the boolean
        /// parameter added in its place.
        /// </summary>
        public const string UNATTENDED = "Unattended_";

        public static string customActionOIDPrefix = "1.2.840.113741.5.6.7.9";
        /// <summary>
        /// Decodes a whole policy. Top-level tags are handled in stream order, and declarations
        /// need PolicyDefinitions to exist already, so a POLICY_DECLERATION tag before any
        /// POLICY_DEFINITION tag fails. Schema versions are checked only after the loop ends.
        /// </summary>
        public static MFAPolicy FromTLV(byte[] tlv)
        {
            var result = new MFAPolicy();

            List<TagVsValue> tagValues = TlvDictionary.DeSerializeToTlvDictionaryWithTags(tlv);

            // A stream without schema version tags is treated as version 1.0, which passes
            // versionComparator without an upgrade.
            var givenMajorVersion = fixedMajorVersion ;
            var givenMinorVersion = fixedMinorVersion;
            foreach (TagVsValue tv in tagValues)
            {
                switch (tv.Tag)
                {
                    case POLICY_ID:
                        result.ID = TlvDictionary.convertToString(tv.Value);
                        break;
                    case POLICY_VERSION:
                        result.PolicyVersion = TlvDictionary.convertToInt(tv.Value);
                        break;
                    case SPEC_VERSION:
                        result.SpecVersion = TlvDictionary.convertToString(tv.Value);
                        break;
                    case POLICY_DATE:
                        result.UpdateTime = TlvDictionary.convertToString(tv.Value);
                        break;
                    case POLICY_SYSTEM_SETTINGS:
                        // Each POLICY_SYSTEM_SETTINGS tag starts a new list, so a second
                        // occurrence of that tag replaces the settings read from the first.
                        result.SystemSettings = new List<SystemSetting>();
                        // Only the value of each inner record is parsed here, and its tag is not
                        // checked.
                        var systemSettingTags = TlvDictionary.DeSerializeToTlvDictionaryWithTags(tv.Value);
                        foreach (var systemSettingTag in systemSettingTags)
                        {
                            result.SystemSettings = MFAPolicy.AddUnique(result.SystemSettings, ParseSystemSettingDefinition(systemSettingTag.Value));
                        }
                        break;
                    case POLICY_DEFINITION:
                        // Several POLICY_DEFINITION tags merge into one MFAConfigurationFiles
                        // object rather than replacing it.
                        if (result.PolicyDefinitions == null)
                        {
                            result.PolicyDefinitions = new MFAConfigurationFiles();
                        }
                        List<TagVsValue> definitionTagValues = TlvDictionary.DeSerializeToTlvDictionaryWithTags(tv.Value);
                        foreach (TagVsValue tags in definitionTagValues)
                        {
                            switch (tags.Tag)
                            {
                                case POLICY_ACTIONS:
                                    ActionDefinition policy = ParsePolicyActionDefin(tags.Value);                                  
                                    // A VPN action ends up with certificate management on even
                                    // when its record had no caching-time tag.
                                    if (policy.IsVPN)   // if its a VPN forcibly turn on Cert Management
                                        policy.certParams.ActionCertificateManagement = true;

                                    result.PolicyDefinitions.Actions = MFAPolicy.AddUnique(result.PolicyDefinitions.Actions, policy);
                                    break;
                                case POLICY_FACTORS:
                                    result.PolicyDefinitions.Factors = MFAPolicy.AddUnique(result.PolicyDefinitions.Factors, ParsePolicyFactorDefin(tags.Value));
                                    break;
                                default:
                                    throw new Exception("Invalid Policy Definition tag");
                            }
                        }
                        break;
                    case FORMAT_VERSION:
                        result.FormatVersion = TlvDictionary.convertToInt(tv.Value);
                        // Any format version other than 1 fails with InvalidProfileException,
                        // while MINIMAL_FORMAT_VERSION is only stored.
                        if (!result.FormatVersion.Equals(1)) //minimal required Format version is 1
                        {
                            throw new InvalidProfileException(Properties.Resources.Error_PolicyFormatVersionNotSupported);
                        }
                        break;
                    case MINIMAL_FORMAT_VERSION:
                        result.MinimalFormatVersion = TlvDictionary.convertToInt(tv.Value); //0 is current minimal
                        break;
                    case POLICY_DECLERATION:
                        foreach (TagVsValue tags in TlvDictionary.DeSerializeToTlvDictionaryWithTags(tv.Value))
                        {
                            switch (tags.Tag)
                            {
                                case POLICY_DECLARATION_DECS:
                                    // Factor definitions parsed so far are passed in so each
                                    // declaration can resolve its definition by name.
                                    result.FactorDeclarations = MFAPolicy.AddUnique(
                                        result.FactorDeclarations, ParseFactorDecl(tags.Value, result.PolicyDefinitions.Factors));
                                    break;
                                case POLICY_DECLARATION_INSTANCES:
                                    result.PolicyDeclarations = MFAPolicy.AddUnique(result.PolicyDeclarations, ParsePolicyDecl(tags.Value));
                                    break;
                                default:
                                    throw new Exception("Invalid Policy Declaration tag");
                            }
                        }
                        break;
                    case POLICY_SCEHMA_MAJOR_VERSION:
                        givenMajorVersion = TlvDictionary.convertToInt(tv.Value);
                        break;
                    case POLICY_SCEHMA_MINOR_VERSION:
                        givenMinorVersion = TlvDictionary.convertToInt(tv.Value);
                        break;
                    default:
                        throw new Exception("Invalid Policy tag");
                }
            }

            // This throws for schemas newer than 1.0 and calls the upgrade step only for older
            // ones.
            if (versionComparator(givenMajorVersion, givenMinorVersion))
            {
                upgradePolicyVersion(givenMajorVersion, givenMinorVersion, result);
            }

            return result;
        }

        /// <summary>
        /// Rejects schemas newer than the fixed version and reports whether an older one needs
        /// upgrading. With the fixed version 1.0: (2,0) throws on the major version, (1,3) throws
        /// on the minor version, (1,0) returns false, and (0,5) returns true.
        /// </summary>
        public static bool versionComparator(int givenMajorVersion, int givenMinorVersion)
        {
            if(givenMajorVersion > fixedMajorVersion) {
                throw new Exception(
                    string.Format("Invalid Schema Major version {0}.  Compiler only supports up to Major version {1}.",
                        givenMajorVersion, fixedMajorVersion)
                    );
            } else if (givenMajorVersion == fixedMajorVersion && givenMinorVersion > fixedMinorVersion)
            {
                throw new Exception(
                    string.Format("Invalid Schema Minor version {0}.  Compiler only supports up to Minor version {1}.",
                        givenMinorVersion, fixedMinorVersion)
                    );
            }
            // Both newer cases have already thrown above, so any difference reaching this line
            // means an older schema.
            return (givenMajorVersion != fixedMajorVersion) || (givenMinorVersion != fixedMinorVersion);
        }

        /// <summary>
        /// FromTLV calls this only when versionComparator reports an older schema, passing the
        /// decoded policy to be adjusted in place.
        /// </summary>
        public static void upgradePolicyVersion(int givenMajorSchemaVersion, int givenMinorSchemaVersion, MFAPolicy pol)
        {
        }


        /// <summary>
        /// Serializes a whole policy. It writes the header fields, then the definitions container,
        /// then the system settings, then the declarations container. This order puts factor
        /// definitions ahead of the declarations that FromTLV resolves against them.
        /// </summary>
        public static byte[] ToTLV(MFAPolicy policy)
        {
            var policyTLV = new TlvDictionary();

            policyTLV.AddToDictionary(POLICY_ID, policy.ID);
            policyTLV.AddToDictionary(POLICY_VERSION, policy.PolicyVersion);
            policyTLV.AddToDictionary(SPEC_VERSION, policy.SpecVersion);
            policyTLV.AddToDictionary(POLICY_DATE, policy.UpdateTime);
            policyTLV.AddToDictionary(FORMAT_VERSION, policy.FormatVersion);
            policyTLV.AddToDictionary(MINIMAL_FORMAT_VERSION, policy.MinimalFormatVersion);

            // The fixed schema version is stamped rather than the version the policy was read
            // with.
            policyTLV.AddToDictionary(POLICY_SCEHMA_MAJOR_VERSION, fixedMajorVersion);
            policyTLV.AddToDictionary(POLICY_SCEHMA_MINOR_VERSION, fixedMinorVersion);

            var definitionTLV = new TlvDictionary();
            foreach (var actionDef in policy.PolicyDefinitions.Actions ?? Enumerable.Empty<ActionDefinition>())
            {
                definitionTLV.AddToDictionary(POLICY_ACTIONS, ToTLV(actionDef));
            }
            // Custom action definitions go under the same POLICY_ACTIONS tag, so FromTLV reads
            // them back into PolicyDefinitions.Actions with the others.
            foreach (var actionDef in policy.CustomActionDefinitions ?? Enumerable.Empty<ActionDefinition>())
            {
                definitionTLV.AddToDictionary(POLICY_ACTIONS, ToTLV(actionDef));
            }
            foreach (var factor in policy.PolicyDefinitions.Factors ?? Enumerable.Empty<FactorDefinition>())
            {
                var factorDefTLV = ToTLV(factor);
                // Parameter definitions are added according to the factor kind. A factor that is
                // both PTD and smart card gets both groups.
                if (factor.isPTD)
                {
                    addPTDFactorParameters(factorDefTLV, factor);
                }
                if (factor.isSmartCard)
                {
                    // The number of certificate and OID parameter slots comes from the first
                    // declaration whose definition is a smart card. With no such declaration, zero
                    // certificate slots are written and the OID group is skipped.
                    var smartCardFactor = policy.FactorDeclarations.FirstOrDefault(
                        fact => fact.Definition.isSmartCard);
                    var numCerts = smartCardFactor != null ? smartCardFactor.SmartCardParameterInstances.SmartCardCertificates.Count : 0;
                    addSmartCardCertificateParameters(factorDefTLV, factor, numCerts);
                    if (smartCardFactor != null && !string.IsNullOrEmpty(smartCardFactor.SmartCardParameterInstances.SmartCardOids.Value))
                    {
                        // The OID slot count is commas + 1, so "a,b,c" gives 3 slots. This matches
                        // the number of entries ToTLV(FactorDeclaration) writes for the same list.
                        addSmartCardOidParameters(factorDefTLV, factor, smartCardFactor.SmartCardParameterInstances.SmartCardOids.Value.Count(ch => ch == ',') + 1);
                    }
                    addSmartCardConstantParameters(factorDefTLV, factor);
                }
                // The parameters are appended above, so the bytes are taken only now.
                definitionTLV.AddToDictionary(POLICY_FACTORS, factorDefTLV.Dictionary);
            }
            policyTLV.AddToDictionary(POLICY_DEFINITION, definitionTLV.Dictionary);
            var mainDecTLV = new TlvDictionary();

            // only write factor declarations once even if they are used in multiple policies
            var factorDeclNamesDict = new Dictionary<String, Boolean>();
            foreach (FactorDeclaration dec in policy.FactorDeclarations ?? Enumerable.Empty<FactorDeclaration>())
            {
                // The first declaration with a given name is written and later ones are skipped. A
                // null Name makes ContainsKey throw ArgumentNullException.
                if (!factorDeclNamesDict.ContainsKey(dec.Name))
                {
                    mainDecTLV.AddToDictionary(POLICY_DECLARATION_DECS, ToTLV(dec));
                    factorDeclNamesDict[dec.Name] = true;
                }
            }

            // Policy instances are not de-duplicated, so each one is written in list order.
            foreach (PolicyInstance dec in policy.PolicyDeclarations ?? Enumerable.Empty<PolicyInstance>())
            {
                mainDecTLV.AddToDictionary(POLICY_DECLARATION_INSTANCES, ToTLV(dec));
            }
            var systemSettingsTLV = new TlvDictionary();
            // The system settings container is always written, even when it holds no settings.
            foreach (var setting in policy.SystemSettings)
            {
                systemSettingsTLV.AddToDictionary(POLICY_SYSTEM_SETTING, ToTLV(setting));
            }
            policyTLV.AddToDictionary(POLICY_SYSTEM_SETTINGS, systemSettingsTLV.Dictionary);
            policyTLV.AddToDictionary(POLICY_DECLERATION, mainDecTLV.Dictionary);

            return policyTLV.Dictionary;
        }
    }
}
