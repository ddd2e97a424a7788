/*
 * Wraps one editable factor parameter for data binding, with validation through IDataErrorInfo.
 * The constructor maps the definition's type option to a CLR type. Each indexer read checks the
 * string ParameterValue against the Min and Max bounds for that type, stores the outcome in Error
 * and HasError, and raises the static ErrorCheck event for listeners. Setters for the definition,
 * bounds and value also mark the whole profile as changed.
 */
using AuthenticateProfileEditor.Helper;
using AuthenticateProfileEditor.Helper.Converters;
using AuthenticateProfileEditor.Model;
using AuthenticateProfileEditor.Properties;
using System;
using System.ComponentModel;

namespace AuthenticateProfileEditor.ViewModel
{
    public class FactorParameterViewModel : ViewModelBase, IDataErrorInfo
    {
        #region Fileds

        /// <summary>
        /// Shared with the owning FactorModel's parameter list, so edits here change the profile
        /// model directly.
        /// </summary>
        private ParameterModel parameterModel;
        /// <summary>
        /// Chooses which branch the indexer validates with. BOOL maps to bool, NUMERIC to Int32,
        /// TEXT and any other option to String, and LEVEL3 to Level3.
        /// </summary>
        private Type bindingType;
    
        #endregion
        #region Properties

        public ParameterDefinition ParameterDefinition
        {
            get
            {
                return parameterModel.ParameterDef;
            }
            set
            {
                parameterModel.ParameterDef = value;
                OnPropertyChanged("ParameterDefinition");
                MultyFactorAuthenticationPluginModel.IsProfileChanged = true;
            }
        }

        /// <summary>
        /// Min and Max write straight into the shared parameter definition. The indexer reads them
        /// as the bounds for string length or numeric value.
        /// </summary>
        public int Min
        {
            get
            {
                return parameterModel.ParameterDef.Min;
            }
            set
            {
                parameterModel.ParameterDef.Min = value;
                OnPropertyChanged("Min");
                MultyFactorAuthenticationPluginModel.IsProfileChanged = true;
            }
        }

        public int Max
        {
            get
            {
                return parameterModel.ParameterDef.Max;
            }
            set
            {
                parameterModel.ParameterDef.Max = value;
                OnPropertyChanged("Max");
                MultyFactorAuthenticationPluginModel.IsProfileChanged = true;
            }
        }

        /// <summary>
        /// The value is always kept as a string, whatever BindingType says. Validation interprets
        /// it.
        /// </summary>
        public string ParameterValue
        {
            get
            {
                return parameterModel.Value;
            }
            set
            {
                parameterModel.Value = value;
                OnPropertyChanged("ParameterValue");
                MultyFactorAuthenticationPluginModel.IsProfileChanged = true;
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Sets BindingType through its property, so a change notification is raised during
        /// construction.
        /// </summary>
        public FactorParameterViewModel(ParameterModel pm) 
        {
            parameterModel = pm;
            switch (pm.ParameterDef.Type)
            {
                case TypeOptions.BOOL:
                    BindingType = typeof(bool);
                    break;
                case TypeOptions.NUMERIC:
                    BindingType = typeof(Int32);
                    break;
                case TypeOptions.TEXT:
                    BindingType = typeof(String);
                    break;
                case TypeOptions.LEVEL3:
                    BindingType = typeof(Level3);
                    break;
                default:
                    BindingType = typeof(String);
                    break;
            }
        }

        public Type BindingType
        {
            get { return bindingType; }
            set
            {
                bindingType = value;
                OnPropertyChanged("BindingType");
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// The meta description for this object.
        /// </summary>
        public String Error { get; private set; }
        /// <summary>
        /// Recomputed on every indexer read. FactorDeclarationViewModel reads it to decide whether
        /// all parameters are clear.
        /// </summary>
        public bool HasError { get; private set; }

        /// <summary>
        /// Indexer to provide granularized checking of data for a specific member.
        /// </summary>
        /// <param name="columnName">the member checked for data error</param>
        /// <returns>Error string</returns>
        public String this[string columnName]
        {
            // columnName is ignored. Every query validates ParameterValue and overwrites Error,
            // whichever member asked.
            get
            {
                Error = "";

                // For a Nullable<T> type the underlying name is used, so a nullable Int32 follows
                // the "Int32" branch.
                String typeName = BindingType.Name == "Nullable`1" ? BindingType.GetGenericArguments()[0].Name : BindingType.Name;

                // A null value of a nullable type is not checked at all.
                if (BindingType.Name == "Nullable`1" && ParameterValue == null)
                    typeName = "NullableValue";

                switch (typeName)
                {
                    case "String":
                        // Checks length inclusively, and a null string passes. With Min 2 and Max
                        // 5, "abcdef" (length 6) fails and "ab" passes.
                        if (ParameterValue != null && (ParameterValue.Length < Min || ParameterValue.Length > Max))
                            Error = String.Format(Resources.StringInputIsLong2, Min, Max);
                        break;
                    case "Byte":
                    case "UInt16":
                    case "UInt32":
                    case "UInt64":
                    case "Int16":
                    case "Int32":
                    case "Int64":

                        // Every integer width is parsed as Int64. With Min 1 and Max 10, "12"
                        // gives the range message, "x" or null gives the format message, and "7"
                        // passes.
                        Int64 parsedInt;
                        if (!Int64.TryParse(ParameterValue, out parsedInt))
                        {
                            this.Error = String.Format(Resources.InvalidNumberFormat, ParameterDefinition.DisplayName);
                        }
                        else if (parsedInt < Min || parsedInt > Max)
                        {
                            Error = String.Format(Resources.NumberIsBig3, ParameterDefinition.DisplayName, Min, Max);
                        }
                        break;
                    case "NullableValue":
                    case "Boolean":
                    // Booleans and Level3 values have no bounds to check.
                    case "Level3":
                        break;
                    default:
                        // Reached only for a type name none of the cases list.
                        this.Error = String.Format("The type {0} is not supported ", typeName);
                        break;
                }

                HasError = !String.IsNullOrEmpty(this.Error);

                // Runs after HasError is updated so listeners see the new state. Every subscriber
                // is notified, whichever parameter was validated.
                if (ErrorCheck != null)
                    ErrorCheck();

                return this.Error;
            }
        }
        #endregion

        public delegate void ParameterErrorFoundHandler();
        /// <summary>
        /// Static, so one event serves all instances, and handlers receive no sender or parameter
        /// identity.
        /// </summary>
        public static event ParameterErrorFoundHandler ErrorCheck;

    }
}
