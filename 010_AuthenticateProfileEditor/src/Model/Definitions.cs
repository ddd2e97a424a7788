using AuthenticateProfileEditor.Helper;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace AuthenticateProfileEditor.Model
{
    /// <summary>
    /// An action the policy can protect (OS login, VPN login, walk-away lock, or a custom one).
    /// </summary>
    public class ActionDefinition
    {
        /// <summary>
        /// Name is matched exactly and case-sensitively by IsWAL, IsOsLogin and IsVPN, so a name
        /// that differs only in case is none of these.
        /// </summary>
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public string DisplayName { get; set; }
        public string Description { get; set; }
        public string FactorsDescription { get; set; }
        [XmlAttribute] public bool HideFactors { get; set; }
        /// <summary>
        /// Each blocked factor name is written as a Factor element inside the BlockedFactors
        /// element.
        /// </summary>
        [XmlArrayItem("Factor")] public List<string> BlockedFactors { get; set; } = new List<string>();
        /// <summary>
        /// Stays an empty set of prerequisites when the element is absent, so callers need no null
        /// check.
        /// </summary>
        public ActionPrerequisites Prerequisites { get; set; } = new ActionPrerequisites();
        /// <summary>
        /// The editor can observe adds and removes through the collection's change notifications.
        /// </summary>
        [XmlArrayItem("Parameter")] public ObservableCollection<ActionParameterDefinition> Parameters { get; set; } = new ObservableCollection<ActionParameterDefinition>();
        /// <summary>
        /// The serializer neither reads nor writes these two, so after loading they always hold
        /// their default values.
        /// </summary>
        [XmlIgnore] public CertificateParameters certParams { get; set; } = new CertificateParameters();
        [XmlIgnore] public ActionParameters actionParams { get; set; } = new ActionParameters();

        public bool IsWAL { get { return Name == "WalkAwayLock"; } }
        public bool IsOsLogin { get { return Name == "OSLogin"; } }
        public bool IsVPN { get { return Name == "VPNLogin"; } }
    }

    /// <summary>
    /// The actions that must be enabled with this one (all or any of them, by Condition), and
    /// the factor groups of which a walk-away lock needs one member in its set.
    /// </summary>
    public class ActionPrerequisites
    {
        /// <summary>
        /// With no Condition attribute, this is the enum's zero value.
        /// </summary>
        [XmlAttribute] public ActionCondition Condition { get; set; }
        [XmlArrayItem("Action")] public List<string> Actions { get; set; } = new List<string>();
        [XmlArrayItem("Required")] public List<RequiredFactorGroup> RequiredFactors { get; set; } = new List<RequiredFactorGroup>();
    }

    public class RequiredFactorGroup
    {
        /// <summary>
        /// There is no wrapper element, so every Factor element directly inside a Required element
        /// joins this group.
        /// </summary>
        [XmlElement("Factor")] public List<string> Group { get; set; } = new List<string>();
    }

    public class ActionParameterDefinition
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string DisplayName { get; set; }
        public string Description { get; set; }
        [XmlAttribute] public TypeOptions Type { get; set; }
        [XmlAttribute] public string Value { get; set; }
        [XmlAttribute] public string DefaultValue { get; set; }
        /// <summary>
        /// Min and Max are 0 when the attribute is missing.
        /// </summary>
        [XmlAttribute] public int Min { get; set; }
        [XmlAttribute] public int Max { get; set; }
        [XmlAttribute] public bool IsEngineParam { get; set; }
        [XmlAttribute] public string Group { get; set; }
        [XmlAttribute] public string GroupOnTrue { get; set; }
        [XmlAttribute] public string GroupOnFalse { get; set; }
    }

    /// <summary>
    /// The certificate the host enrolls for an action (VPN and custom actions).
    /// </summary>
    public class CertificateParameters
    {
        public bool ActionCertificateManagement { get; set; }
        /// <summary>Minutes; the stream holds seconds.</summary>
        public short AuthenticateCacheTimeValue { get; set; }
        public string TemplateCertificateName { get; set; }
        public string CAurlValue { get; set; }
        public string CertificateWebServerValue { get; set; }
        public bool AttendedCertificateValue { get; set; }
        public bool AuthenticateManagesCertificates { get; set; }

        public CertificateParameters()
        {
        }

        /// <summary>
        /// Every field is a value type or a string, so the copy shares nothing mutable with other.
        /// A null other throws.
        /// </summary>
        public CertificateParameters(CertificateParameters other)
        {
            ActionCertificateManagement = other.ActionCertificateManagement;
            AuthenticateCacheTimeValue = other.AuthenticateCacheTimeValue;
            TemplateCertificateName = other.TemplateCertificateName;
            CAurlValue = other.CAurlValue;
            CertificateWebServerValue = other.CertificateWebServerValue;
            AttendedCertificateValue = other.AttendedCertificateValue;
            AuthenticateManagesCertificates = other.AuthenticateManagesCertificates;
        }

        public override bool Equals(object obj)
        {
            var other = obj as CertificateParameters;
            // Strings are compared by value, and a null equals only a null.
            return other != null && ActionCertificateManagement == other.ActionCertificateManagement && AuthenticateCacheTimeValue == other.AuthenticateCacheTimeValue
                && TemplateCertificateName == other.TemplateCertificateName && CAurlValue == other.CAurlValue && CertificateWebServerValue == other.CertificateWebServerValue
                && AttendedCertificateValue == other.AttendedCertificateValue && AuthenticateManagesCertificates == other.AuthenticateManagesCertificates;
        }

        public override int GetHashCode()
        {
            // Equal objects always share AuthenticateCacheTimeValue, so this hash agrees with
            // Equals. Any two objects with the same cache time collide.
            return AuthenticateCacheTimeValue.GetHashCode();
        }

        /// <summary>
        /// The certificate settings as the profile summary lists them; empty while management is off.
        /// </summary>
        public string SummaryString()
        {
            // While management is off, the summary is empty even when the other fields hold
            // values.
            if (!ActionCertificateManagement)
            {
                return string.Empty;
            }
            // Booleans print as True or False. The cache time prints as stored, with no
            // conversion.
            return string.Format("\nCertificate management: {0}\n\tTemplate: {1}\n\tCA URL: {2}\n\tWeb server: {3}\n\tAttended enrollment: {4}\n\tAuthentication caching (minutes): {5}\n",
                AuthenticateManagesCertificates, TemplateCertificateName, CAurlValue, CertificateWebServerValue, AttendedCertificateValue, AuthenticateCacheTimeValue);
        }
    }

    public class ActionParameters
    {
        public bool OSPasswordBlock { get; set; }
        public string WALTimeTolerance { get; set; }

        public ActionParameters()
        {
        }

        public ActionParameters(ActionParameters other)
        {
            OSPasswordBlock = other.OSPasswordBlock;
            WALTimeTolerance = other.WALTimeTolerance;
        }

        public override bool Equals(object obj)
        {
            var other = obj as ActionParameters;
            // WALTimeTolerance is compared as text, so "5" and "05" differ.
            return other != null && OSPasswordBlock == other.OSPasswordBlock && WALTimeTolerance == other.WALTimeTolerance;
        }

        public override int GetHashCode()
        {
            // The hash uses only the flag, which equal objects always share.
            return OSPasswordBlock.GetHashCode();
        }
    }

    /// <summary>
    /// A factor the policy can ask for. The PIN, Bluetooth preference and smart-card parameter
    /// definitions are the same for every factor; which of them apply follows isPTD, isSoftBT
    /// and isSmartCard.
    /// </summary>
    public class FactorDefinition
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string DeclarationName { get; set; }
        [XmlAttribute] public string DisplayName { get; set; }
        [XmlAttribute] public UIOptions UI { get; set; }
        [XmlAttribute] public FactorType FactorSecurityType { get; set; }
        [XmlAttribute] public bool IsContinuous { get; set; }
        [XmlAttribute] public bool IsHardened { get; set; }
        [XmlArrayItem("Parameter")] public List<ParameterDefinition> Parameters { get; set; } = new List<ParameterDefinition>();
        [XmlArrayItem("Factor")] public List<BlockingFactor> BlockingFactors { get; set; } = new List<BlockingFactor>();

        /// <summary>
        /// These are public, settable and not ignored, so they are written as elements. An element
        /// in the stream replaces the default below, and an absent one keeps it.
        /// </summary>
        public ParameterDefinition PinMinLength { get; set; } = new ParameterDefinition { Name = "pinMinLength", Type = TypeOptions.NUMERIC, Default = "4", Min = 4, Max = 12 };
        public ParameterDefinition PinMinUnique { get; set; } = new ParameterDefinition { Name = "pinMinUnique", Type = TypeOptions.NUMERIC, Default = "4", Min = 1, Max = 10 };
        public ParameterDefinition PinAppletId { get; set; } = new ParameterDefinition { Name = "pinAppletId", Type = TypeOptions.TEXT };
        /// <summary>
        /// With no Min set, the range here is 0 to 1440.
        /// </summary>
        public ParameterDefinition PinCacheTimeout { get; set; } = new ParameterDefinition { Name = "pinCacheTimeout", Type = TypeOptions.NUMERIC, Default = "0", Max = 1440 };
        public ParameterDefinition PreferSoftBt { get; set; } = new ParameterDefinition { Name = "PreferSoftBT", Type = TypeOptions.BOOL, Default = "false" };
        public SmartCardParameterDefinitions SmartCardParameters { get; set; } = new SmartCardParameterDefinitions();

        /// <summary>
        /// int.Parse throws when Default is not an integer, including null. The initial "4" gives
        /// 4.
        /// </summary>
        public int PinMinLengthDefaultValue { get { return int.Parse(PinMinLength.Default); } }
        public int PinMinUniqueDefaultValue { get { return int.Parse(PinMinUnique.Default); } }

        public bool isPTD { get { return Name == "PtdFactor"; } }
        public bool isSoftBT { get { return Name == "SoftBT"; } }
        public bool isSmartCard { get { return Name == "PhysicalSmartcard"; } }
    }

    public class BlockingFactor
    {
        [XmlAttribute] public string Name { get; set; }
    }

    public class ParameterDefinition
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string DisplayName { get; set; }
        [XmlAttribute] public bool IsEnrollment { get; set; }
        [XmlAttribute] public TypeOptions Type { get; set; }
        [XmlAttribute] public string Default { get; set; }
        [XmlAttribute] public int Min { get; set; }
        [XmlAttribute] public int Max { get; set; }
        [XmlAttribute] public bool ReadOnly { get; set; }
    }

    /// <summary>
    /// A smart-card factor's parameters. Certificates and OIDs are stored once per entry, with
    /// the entry's index added to these names (see TLVPolicy).
    /// </summary>
    public class SmartCardParameterDefinitions
    {
        public SmartCardCertificateDefinition SmartCardCertificate { get; set; } = new SmartCardCertificateDefinition();
        /// <summary>
        /// The empty defaults mean no OID and no reader name.
        /// </summary>
        public ParameterDefinition SmartCardOids { get; set; } = new ParameterDefinition { Name = "CertOID", Type = TypeOptions.TEXT, Default = "" };
        public ParameterDefinition SmartCardReaderName { get; set; } = new ParameterDefinition { Name = "ReaderName", Type = TypeOptions.TEXT, Default = "" };
        public ParameterDefinition SmartCardReplay { get; set; } = new ParameterDefinition { Name = "AllowPinReplay", Type = TypeOptions.BOOL, Default = "true" };
        /// <summary>
        /// No Min is set, so the range is 0 to 720, with 24 as the default.
        /// </summary>
        public ParameterDefinition SmartCardClrFrequency { get; set; } = new ParameterDefinition { Name = "CrlFrequency", Type = TypeOptions.NUMERIC, Default = "24", Max = 720 };
    }

    public class SmartCardCertificateDefinition
    {
        public ParameterDefinition FileName { get; set; } = new ParameterDefinition { Name = "CACertFile", Type = TypeOptions.TEXT };
        public ParameterDefinition CertThumbprint { get; set; } = new ParameterDefinition { Name = "CACertThumbprint", Type = TypeOptions.TEXT };
    }
}
