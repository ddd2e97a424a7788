/*
 * Keeps one shared MFA policy set, created on first access, with its list of policies, a version
 * stamp taken at creation and a fixed schema string. Validate checks the enabled policies before
 * use: at least one must be enabled, each one's prerequisite actions must be met by the action
 * names of enabled policies, and then each policy checks itself. Failures throw
 * InvalidProfileException.
 */
using AuthenticateProfileEditor.Properties;
using ProfileEditorCommons;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AuthenticateProfileEditor.Model
{
    public class MFAPolicyModel
    {
        public static string POLICY_SCHEMA_VERSION = "2.0";
        private static MFAPolicyModel _instance = null;

        public static MFAPolicyModel Instance
        {
            get 
            {
                if (_instance == null)
                {
                    _instance = new MFAPolicyModel();
                }
                return MFAPolicyModel._instance;
            }
        }

        public Int32 Version
        {
            get; set;
        }
        public string PolicySchema
        {
            get
            {
                return MFAPolicyModel.POLICY_SCHEMA_VERSION;
            }
        }
        public List<PolicyModel> Policies
        {
            get; private set;
        }
        public List<PolicyModel> ActivePolicies
        {
            get
            {
                return Policies.Where(x => x.IsEnabled).ToList();
            }
        }

        private MFAPolicyModel()
        {
            Policies = new List<PolicyModel>();
            // File time counts 100-nanosecond ticks, so 60 × 10,000,000 = 600,000,000 ticks make
            // one minute; an hour of ticks divides to 60.
            Version = Convert.ToInt32(DateTime.Now.ToFileTimeUtc() / (60 * 10 * 1000 * 1000L)); // minutes since 1/1/1601
        }

        public void Validate()
        {
            List<PolicyModel> actives = Policies.Where(x => x.IsEnabled).ToList();

            if (actives.Count == 0)
            {
                throw new InvalidProfileException(Resources.Error_NoPolicyInstance);
            }

            // Only enabled policies count toward prerequisites, so a disabled policy never
            // satisfies another's requirement.
            List<string> names = actives.Select(x => x.ActionDef.Name).ToList();
            foreach (var item in actives)
            {
                if (item.ActionDef.Prerequisites.Actions.Count > 0)
                {
                    var condition = item.ActionDef.Prerequisites.Condition;
                    // Or needs any one listed action among the enabled names, And needs every one;
                    // with prerequisites A and B and only A enabled, Or passes and And throws. Any
                    // other condition skips the check, though the policy is still validated.
                    if (condition == ActionCondition.Or)
                    {
                        if (!item.ActionDef.Prerequisites.Actions.Any(x => names.Contains(x)))
                        {
                            throw new InvalidProfileException(String.Format(Resources.Error_Missing_Prerequisite,
                                item.PolicyName, GetPrerequisteNames(item, Resources.Error_Missing_Prerequisite_Or_Separator)));
                        }
                    }
                    else if (condition == ActionCondition.And)
                    {
                        if (!item.ActionDef.Prerequisites.Actions.All(x => names.Contains(x)))
                        {
                            throw new InvalidProfileException(String.Format(Resources.Error_Missing_Prerequisite,
                                item.PolicyName, GetPrerequisteNames(item, Resources.Error_Missing_Prerequisite_And_Separator)));
                        }
                    }
                }
                // Prerequisites are checked before the policy's own validation, so a missing
                // prerequisite is reported first.
                item.Validate();
            }
        }

        private String GetPrerequisteNames(PolicyModel pm, String separator)
        {
            List<String> prereqs = new List<String>();
            foreach (var action in pm.ActionDef.Prerequisites.Actions)
            {
                // Looks through all policies, enabled or not, to turn action names into policy
                // names; actions with no matching policy are dropped, and none at all yields an
                // empty string.
                var policyModel = Policies.FirstOrDefault(x => x.ActionDef.Name.Equals(action));
                if (policyModel != null)
                {
                    prereqs.Add(policyModel.PolicyName);
                }
            }
            if (prereqs.Count == 0)
            {
                return "";
            }
            return string.Join(separator, prereqs.ToArray());
        }
    }
}
