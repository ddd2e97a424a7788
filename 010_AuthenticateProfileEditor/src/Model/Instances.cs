using System.Collections.Generic;

namespace AuthenticateProfileEditor.Model
{
    /// <summary>
    /// A declared factor: a definition under a declaration name, with its parameter values.
    /// </summary>
    public class FactorDeclaration
    {
        public string Name { get; set; }
        public FactorDefinition Definition { get; set; }
        public string DefinitionName { get { return Definition.Name; } }
        public List<ParameterInstance> Params { get; set; } = new List<ParameterInstance>();
        public ParameterInstance PinMinLength { get; set; }
        public ParameterInstance PinMinUnique { get; set; }
        public ParameterInstance PreferSoftBt { get; set; }
        public SmartCardParameterInstance SmartCardParameterInstances { get; set; } = new SmartCardParameterInstance();

        public int PinMinLengthValue { get { return short.Parse(PinMinLength.Value); } }
        public int PinMinUniqueValue { get { return short.Parse(PinMinUnique.Value); } }
    }

    /// <summary>
    /// A factor in a factor set of an action.
    /// </summary>
    public class FactorInstance
    {
        public string Name { get; set; }
        public bool IsCondition { get; set; }
        public List<ParameterInstance> Params { get; set; } = new List<ParameterInstance>();
        public ParameterInstance PinMinLength { get; set; }
        public ParameterInstance PinMinUnique { get; set; }
        public ParameterInstance PreferSoftBt { get; set; }
        public SmartCardParameterInstance SmartCardParameterInstances { get; set; }
    }

    /// <summary>
    /// Factors that together satisfy an action, and whether they are checked continuously.
    /// </summary>
    public class FactorSet
    {
        public List<FactorInstance> Instances { get; set; } = new List<FactorInstance>();
        public bool IsForceContinuous { get; set; } = true;
        public long ContinuousDisconnectCheck { get; set; }
        public long ContinuousReconnectCheck { get; set; }
    }

    /// <summary>
    /// The declaration of an enabled action: its ID and factor sets (any one set satisfies it).
    /// </summary>
    public class PolicyInstance
    {
        public string ID { get; set; }
        public List<FactorSet> FactorSets { get; set; } = new List<FactorSet>();
    }

    public class ParameterInstance
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class SystemSetting
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class SmartCardParameterInstance
    {
        public List<SmartCardCertificateParameterInstance> SmartCardCertificates { get; set; } = new List<SmartCardCertificateParameterInstance>();
        public ParameterInstance SmartCardOids { get; set; }
        public ParameterInstance SmartCardReaderName { get; set; }
        public ParameterInstance SmartCardReplay { get; set; }
        public ParameterInstance SmartCardClrFrequency { get; set; }
    }

    public class SmartCardCertificateParameterInstance
    {
        public ParameterInstance FileName { get; set; }
        public ParameterInstance CertThumbprint { get; set; }
    }
}
