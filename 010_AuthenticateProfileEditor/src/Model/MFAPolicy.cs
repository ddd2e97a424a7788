using AuthenticateProfileEditor.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace AuthenticateProfileEditor.Model
{
    /// <summary>
    /// The whole MFA policy as the TLV stream holds it: definitions, factor declarations, one
    /// declaration per enabled action, and system settings.
    /// </summary>
    public class MFAPolicy
    {
        public string ID { get; set; }
        public int PolicyVersion { get; set; }
        public string SpecVersion { get; set; }
        public string UpdateTime { get; set; }
        public int FormatVersion { get; set; } = 1;
        public int MinimalFormatVersion { get; set; }
        public MFAConfigurationFiles PolicyDefinitions { get; set; } = new MFAConfigurationFiles();
        public List<ActionDefinition> CustomActionDefinitions { get; set; } = new List<ActionDefinition>();
        public List<FactorDeclaration> FactorDeclarations { get; set; } = new List<FactorDeclaration>();
        public List<PolicyInstance> PolicyDeclarations { get; set; } = new List<PolicyInstance>();
        public List<SystemSetting> SystemSettings { get; set; } = new List<SystemSetting>();

        /// <summary>
        /// Adds the item unless the list already holds an equal one; a null list is created.
        /// </summary>
        public static List<T> AddUnique<T>(List<T> list, T item)
        {
            list = list ?? new List<T>();
            if (!list.Contains(item))
            {
                list.Add(item);
            }
            return list;
        }

        // The stream holds the enum names upper-cased (see TLVPolicy.ToTLV), so names match in any case.
        public static UIOptions GetUIOptions(string value)
        {
            return (UIOptions)Enum.Parse(typeof(UIOptions), value, true);
        }

        public static FactorType GetSecurityType(string value)
        {
            return (FactorType)Enum.Parse(typeof(FactorType), value, true);
        }

        public static TypeOptions GetTypeOptions(string value)
        {
            return (TypeOptions)Enum.Parse(typeof(TypeOptions), value, true);
        }
    }

    /// <summary>
    /// The action and factor definitions of a configuration file: the embedded default.config
    /// and the add-on *actions.config files.
    /// </summary>
    [XmlRoot("configuration")]
    public class MFAConfigurationFiles
    {
        [XmlArray("actions"), XmlArrayItem("action")]
        public List<ActionDefinition> Actions { get; set; } = new List<ActionDefinition>();

        [XmlArray("factors"), XmlArrayItem("factor")]
        public List<FactorDefinition> Factors { get; set; } = new List<FactorDefinition>();

        /// <summary>
        /// Adds the other file's actions. An action whose name or ID is already here is reported
        /// and, when checkDisblingActions is set, left out so it cannot replace (and so disable)
        /// the one already loaded; otherwise it replaces it.
        /// </summary>
        public List<KeyValuePair<string, string>> MergeActions(MFAConfigurationFiles other, bool checkDisblingActions)
        {
            var errors = new List<KeyValuePair<string, string>>();
            foreach (var action in other.Actions)
            {
                var present = Actions.FirstOrDefault(a => a.Name == action.Name || (action.Id != null && a.Id == action.Id));
                if (present != null)
                {
                    errors.Add(new KeyValuePair<string, string>(action.DisplayName ?? action.Name, "The action is already defined."));
                    if (checkDisblingActions)
                    {
                        continue;
                    }
                    Actions.Remove(present);
                }
                Actions.Add(action);
            }
            return errors;
        }

        /// <summary>
        /// Joins the add-on actions to these definitions; clashes are reported and left out.
        /// </summary>
        public List<KeyValuePair<string, string>> UnionActions(MFAConfigurationFiles other)
        {
            return MergeActions(other, true);
        }
    }
}
