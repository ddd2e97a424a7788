using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace AuthenticateProfileEditor.Model
{
    /// <summary>
    /// A new profile: the management node with the default host sections.
    /// </summary>
    public class MFAProfileModel
    {
        public ManagementNode Management { get; set; } = new ManagementNode();
    }

    /// <summary>
    /// The profile XML: Management / ManagedElement (component-id = the plug-in's GUID) /
    /// MFAPolicy with the host settings and the signed firmware policy.
    /// </summary>
    [XmlRoot("Management")]
    public class ManagementNode
    {
        public ManagedElement ManagedElement { get; set; } = new ManagedElement();
    }

    public class ManagedElement
    {
        [XmlAttribute("component-id")] public string ComponentId { get; set; } = "b4efb937-7caf-4b51-bc30-2224c5790f11";
        public MFAPolicyNode MFAPolicy { get; set; } = new MFAPolicyNode();
    }

    public class MFAPolicyNode
    {
        public HostPolicyNode HostPolicy { get; set; } = new HostPolicyNode();
        public FWPolicy FWPolicy { get; set; } = new FWPolicy();
    }

    public class HostPolicyNode
    {
        public HostPolicySchema HostPolicySchema { get; set; } = new HostPolicySchema();
    }

    /// <summary>
    /// Starts with the six default sections; a profile read from XML adds its own after them
    /// (SetProfile then drops the defaults).
    /// </summary>
    public class HostPolicySchema
    {
        [XmlElement("Section")]
        public ObservableCollection<Section> Sections { get; set; } = new ObservableCollection<Section>
        {
            new Section("General_Management", new Setting("Enabled", "1")),
            new Section("OSLogin", new Setting("Enabled", "1")),
            new Section("OSLogin_StoredOSCredentials", new Setting("Enabled", "1")),
            new Section("VPNLogin", new Setting("Enabled", "1")),
            new Section("WalkAwayLock", new Setting("Enabled", "1"), new Setting("TimeTolerance", "5")),
            new Section("Telemetry", new Setting("Enabled", "1")),
        };
    }

    public class Section
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlElement("Setting")] public Setting[] Settings { get; set; }

        public Section()
        {
        }

        public Section(string name, params Setting[] settings)
        {
            Name = name;
            Settings = settings;
        }
    }

    public class Setting
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Value { get; set; }

        public Setting()
        {
        }

        public Setting(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }

    /// <summary>
    /// What the firmware enforces: the signed TLV policy and the signer's certificate chain (as
    /// 001's Verify-Response /PolicyFile reads them).
    /// </summary>
    public class FWPolicy
    {
        public CompiledPolicy CompiledPolicy { get; set; } = new CompiledPolicy();
        public AdministrativeCertificate AdministrativeCertificate { get; set; } = new AdministrativeCertificate();
    }

    public class CompiledPolicy
    {
        [XmlAttribute("format")] public string Format { get; set; } = "base64";
        [XmlAttribute("signed")] public string Signed { get; set; } = "true";
        [XmlText] public string Policy { get; set; }
    }

    public class AdministrativeCertificate
    {
        [XmlAttribute("format")] public string Format { get; set; } = "p7b";
        [XmlAttribute] public string thumbprint { get; set; }
        [XmlText] public string Certificate { get; set; }
    }
}
