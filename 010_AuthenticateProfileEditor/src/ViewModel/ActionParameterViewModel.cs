/*
 * Wraps one action parameter definition so WPF can bind to its value, range and grouping, and
 * checks the value through IDataErrorInfo. Each instance keeps the shared list of sibling
 * parameter view models. Setting ParameterValue raises IsEnable on every sibling, so parameters
 * that depend on a group re-evaluate whether they are enabled. The indexer chooses its validation
 * from BindingType, which the constructor sets from the definition's type, and it raises the
 * static ErrorCheck event whenever an instance's HasError flips. Setters of editable values mark
 * the profile as changed.
 */
using AuthenticateProfileEditor.Helper;
using AuthenticateProfileEditor.Model;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace AuthenticateProfileEditor.ViewModel
{
    public class ActionParameterViewModel : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Sibling list passed in by the constructor. IsEnable searches it for group controllers,
        /// and the ParameterValue setter walks it to refresh every sibling.
        /// </summary>
        private ObservableCollection<ActionParameterViewModel> _actionsParametersList;

        public delegate void ParameterErrorFoundHandler();
        /// <summary>
        /// Static, so one subscriber list is shared by all instances. The indexer raises it only
        /// when that instance's HasError changes value.
        /// </summary>
        public static event ParameterErrorFoundHandler ErrorCheck;

        private ActionParameterDefinition parameterModel;
        private Type bindingType;

        public ActionParameterDefinition ParameterDefinition
        {
            get
            {
                return parameterModel;
            }
            set
            {
                parameterModel = value;
                OnPropertyChanged("ParameterDefinition");
                MultyFactorAuthenticationPluginModel.IsProfileChanged = true;
            }
        }

        public int Min
        {
            get
            {
                return parameterModel.Min;
            }
            set
            {
                parameterModel.Min = value;
                OnPropertyChanged("Min");
                MultyFactorAuthenticationPluginModel.IsProfileChanged = true;
            }
        }
        public bool IsEngineParam
        {
            get
            {
                return parameterModel.IsEngineParam;
            }
        }

        // A group is being used by the 2 following properties.
        public bool IsEnableGroup
        {
            get
            {
                // A parameter acts as a group toggle only when both GroupOnTrue and GroupOnFalse
                // are non-empty. If either one is empty, the group visibility properties below
                // treat it as an ordinary parameter.
                return ((!string.IsNullOrEmpty(parameterModel.GroupOnTrue)) && (!string.IsNullOrEmpty(parameterModel.GroupOnFalse)));
            }
        }
        public Visibility IsVisibleGroup
        {
            get
            {
                if (IsEnableGroup == false)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public Visibility IsNotVisibleGroup
        {
            get
            {
                if (IsEnableGroup == false)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Gives the group state as the text "true" or "false" rather than as a bool.
        /// </summary>
        public string IsGroup
        {
            get
            {
                if (IsEnableGroup == false)
                {
                    return "false";
                }
                else
                {
                    return "true";
                }
            }
        }

        // A group is being used by the following property. 
        public bool IsEnable
        {
            get
            {
                // A parameter with no Group is always enabled. Otherwise it is enabled only when
                // every sibling whose GroupOnTrue equals Group, ignoring case, holds "true", and
                // every sibling whose GroupOnFalse matches holds "false". For example, with Group
                // "g", controller A (GroupOnTrue "G", value "True") and controller B (GroupOnFalse
                // "g", value "false") leave it enabled.
                if (!string.IsNullOrEmpty(ParameterDefinition.Group))
                {
                    var parametersGroupOnTrue = from p in _actionsParametersList
                                                where (string.IsNullOrEmpty(p.ParameterDefinition.GroupOnTrue) == false &&
                                                       p.ParameterDefinition.GroupOnTrue.ToLowerInvariant() == ParameterDefinition.Group.ToLowerInvariant())
                                                select p;

                    var parametersGroupOnFalse = from p in _actionsParametersList
                                                 where (string.IsNullOrEmpty(p.ParameterDefinition.GroupOnFalse) == false &&
                                                        p.ParameterDefinition.GroupOnFalse.ToLowerInvariant() == ParameterDefinition.Group.ToLowerInvariant())
                                                 select p;
                    // All returns true on an empty sequence, so if no sibling names this group,
                    // that side of the condition counts as satisfied.
                    if ((parametersGroupOnTrue != null && parametersGroupOnTrue.All(p => p.parameterModel.Value.ToLowerInvariant() == "true")) &&
                        (parametersGroupOnFalse != null && parametersGroupOnFalse.All(p => p.parameterModel.Value.ToLowerInvariant() == "false")))
                    {
                        return true;
                    }
                    return false;
                }
                return true;
            }
        }

        public string Group
        {
            get
            {
                return ParameterDefinition.Group;
            }
        }

        public string ShiftRight
        {
            get
            {
                if (string.IsNullOrEmpty(ParameterDefinition.Group))
                {
                    // Margin in left,top,right,bottom form: grouped parameters are pushed 20 units
                    // to the right of ungrouped ones.
                    return "0,0,0,0";
                }
                else
                {
                    return "20,0,0,0";
                }
            }
        }

        public int Max
        {
            get
            {
                return parameterModel.Max;
            }
            set
            {
                parameterModel.Max = value;
                OnPropertyChanged("Max");
                MultyFactorAuthenticationPluginModel.IsProfileChanged = true;
            }
        }

        public string ParameterValue
        {
            get { return parameterModel.Value; }
            set
            {
                parameterModel.Value = value;
                OnPropertyChanged("ParameterValue");

                // Update UI according to new parameter value
                foreach (ActionParameterViewModel actionParameter in _actionsParametersList)
                {
                    actionParameter.OnPropertyChanged("IsEnable");
                }

                MultyFactorAuthenticationPluginModel.IsProfileChanged = true;
            }
        }

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ActionParameterViewModel(ActionParameterDefinition pd, ObservableCollection<ActionParameterViewModel> actionsPerameters)
        {
            parameterModel = pd;
            // Picks the type that drives validation in the indexer. Any type not listed, including
            // TEXT, falls back to String, which is checked by length.
            switch (pd.Type)
            {
                case TypeOptions.BOOL:
                    BindingType = typeof(Boolean);
                    break;

                case TypeOptions.NUMERIC:
                    BindingType = typeof(Int32);
                    break;

                case TypeOptions.LEVEL3:
                    BindingType = typeof(Level3);
                    break;

                case TypeOptions.TEXT:
                default:
                    BindingType = typeof(String);
                    break;
            }

            _actionsParametersList = actionsPerameters;
            // Starts with no error message. HasError also starts false, so the first failing
            // validation counts as a change and raises ErrorCheck.
            Error = "";
        }

        #endregion Constructor
        ///
        /// Keep the binding type
        /// 
        public Type BindingType
        {
            get
            {
                return bindingType;
            }
            set
            {
                bindingType = value;
                OnPropertyChanged("BindingType");
            }
        }

        /// Implelement the two interface properties and methods         
        /// 
        public string Error
        {
            get;
            private set;
        }

        public bool HasError
        {
            get;
            private set;
        }

        /// <summary>
        /// Validation of a value.
        /// Value is Max - Min byte for input factor and numbers for all other factors.
        /// </summary>
        /// <param name="columnName">columnName = ParameterValue</param>
        /// <returns></returns>
        public string this[string columnName]
        {
            get
            {
                Error = "";

                // A Nullable type is validated as its inner type, so Nullable<Int32> gives
                // "Int32". Other types use their own short name.
                String targetType = (BindingType.Name == "Nullable`1") ? BindingType.GetGenericArguments()[0].Name : BindingType.Name;

                // A null value on a nullable binding type goes to a case that skips all checks.
                if (BindingType.Name == "Nullable`1" && ParameterValue == null)
                {
                    targetType = "NullableValue";
                }

                switch (targetType)
                {
                    case "String":
                        if (ParameterValue != null)
                            if (ParameterValue.Length < Min || ParameterValue.Length > Max)
                                Error = string.Format(Properties.Resources.StringInputIsLong2, Min, Max);
                        break;

                    case "Byte":
                    case "UInt16":
                    case "UInt32":
                    case "UInt64":
                    case "Int16":
                    case "Int32":
                    case "Int64":
                        Int64 val;
                        // Every integer type is parsed as Int64 and then compared with the int Min
                        // and Max. For example, "12a" gives the format error, while "300" with Max
                        // 255 gives the range error.
                        if (!Int64.TryParse(ParameterValue, out val))
                        {
                            Error = string.Format(Properties.Resources.InvalidNumberFormat,
                                ParameterDefinition.DisplayName);
                        }
                        else if (val < Min || val > Max)
                        {
                            Error = string.Format(Properties.Resources.NumberIsBig3,
                                ParameterDefinition.DisplayName, Min, Max);
                        }
                        break;

                    case "NullableValue":
                        break;

                    case "Boolean":
                        break;

                    case "Level3":
                        break;
                    // Any other type that is not listed falls through to this case, so it
                    // always reports an error.
                    default:
                        Error = string.Format("The type {0} is not supported ", targetType);
                        break;
                }
                // ErrorCheck fires only on a transition. Going from valid to invalid raises it
                // once; validating again with the same error does not raise it again.
                bool previousHasError = HasError;
                HasError = !string.IsNullOrEmpty(Error);
                if (ErrorCheck != null && previousHasError != HasError)
                {
                    ErrorCheck();
                }

                // The same message is returned whatever columnName is asked for, because only
                // ParameterValue is validated.
                return Error;
            }
        }
    }
}
