/*
 * Defines the option enums used by the profile editor across two namespaces. Where XmlEnum is
 * present it fixes the text XmlSerializer writes and reads for each member; the enums without it
 * are serialized by their member names.
 */
using System.Windows.Controls;
using System.Xml.Serialization;

namespace AuthenticateProfileEditor.Helper
{
    [System.Serializable]
    public enum UIOptions
    {
        [XmlEnum("Yes")]
        Yes = 0,
        [XmlEnum("No")]
        No = 1,
        [XmlEnum("Optional")]
        Optional = 2
    }

    [System.Serializable]
    public enum TypeOptions
    {
        [XmlEnum("TEXT")]
        TEXT = 0,
        [XmlEnum("NUMERIC")]
        NUMERIC = 1,
        [XmlEnum("BOOL")]
        BOOL = 2,
        [XmlEnum("LEVEL3")]
        LEVEL3 = 3
    }

    /// <summary>
    /// Undefined is 0, so an unset FactorType field reads as Undefined.
    /// </summary>
    [System.Serializable]
    public enum FactorType
    {
        [XmlEnum("Undefined")]
        Undefined = 0,
        [XmlEnum("INTERNAL")]
        INTERNAL = 1,
        [XmlEnum("SECURE")]
        SECURE = 2,
        [XmlEnum("TRUSTED")]
        TRUSTED = 3,
        [XmlEnum("TRUSTED_CERT")]
        TRUSTED_CERT = 4,
        [XmlEnum("SOFT")]
        SOFT = 5,
        [XmlEnum("OPEN")]
        OPEN = 6
    }


    /// <summary>
    /// No XmlEnum or Serializable attributes here, unlike the enums above.
    /// </summary>
    public enum RelationSelection
    {
        All = 0,
        Any = 1,
        Custom = 2
    }

    public enum Level3
    {
        HIGH = 0,
        MEDIUM = 1,
        LOW = 2
    }
}

namespace AuthenticateProfileEditor.Model
{
    /// <summary>
    /// Or is 0, so an unset ActionCondition defaults to Or.
    /// </summary>
    public enum ActionCondition
    {
        // OR Condition
        Or = 0,
        // AND Condition
        And = 1
    }

    public enum ParameterRelation
    {
        [XmlEnum(Name = "EQU")]
        EQU = 0,
        [XmlEnum(Name = "NEQ")]
        NEQ = 1,
        [XmlEnum(Name = "LSS")]
        LSS = 2,
        [XmlEnum(Name = "LEQ")]
        LEQ = 3,
        [XmlEnum(Name = "GTR")]
        GTR = 4,
        [XmlEnum(Name = "GEQ")]
        GEQ = 5
    }
}
