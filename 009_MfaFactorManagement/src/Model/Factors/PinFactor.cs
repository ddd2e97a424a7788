/*
 * Models the PIN factor under the engine name "PtdFactor_Decl", exposed through a static method so
 * other code can use the name without an instance. It picks the user action from support and
 * enrollment state. LoadParameters reads the pinMinLength and pinMinUnique values from cached
 * discovery parameters into MinDigits and MinUnique, which stay 0 until it runs.
 */
using System;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;
using MfaFactorManagement.Common;
using MfaFactorManagement.Properties;
using MfaFactorManagement.Model.UserActions;
using GALDEZO.MFA.Adapter;

namespace MfaFactorManagement.Model.Factors
{
    class PinFactor : AFactor
    {
        private const string MinDigitsParamName = "pinMinLength";
        private const string MinUniqueParamName = "pinMinUnique";

        public override string EngineName { get { return factorDeclarationName(); } }

        /// <summary>
        /// The declaration name is PtdFactor_Decl.
        /// </summary>
        /// <returns>"PtdFactor_Decl"</returns>
        public static string factorDeclarationName()
        {
            return "PtdFactor_Decl";
        }

        public override string LocalizedName
        {
            get { return Resources.Model_Factor_PIN_Name; }
        }

        public async override Task<IUserAction> GetPreferedUserAction()
        {
            IUserAction preferedAction = null;
            if (!IsFactorSupported())
            {
                preferedAction = new UnsupportedPIN();
            }
            else if (await IsFactorEnrolled())
            {
                // An enrolled PIN offers re-enrollment rather than removal.
                preferedAction = new ReenrollPIN();
            }
            else
            {
                preferedAction = new EnrollPIN();
            }

            return preferedAction;
        }

        public override BitmapImage FactorIcon { get { return new BitmapImage(new System.Uri("/MfaFactorManagement;component/Graphics/pin_pad.png", System.UriKind.Relative)); } }

        /// <summary>
        /// Returns 0 for null, empty or non-integer text. For example, "6" gives 6, "six" gives 0,
        /// "3000000000" overflows Int32 and also gives 0, and "-1" parses to -1.
        /// </summary>
        private int ParseParam(string valStr)
        {
            if (string.IsNullOrEmpty(valStr))
            {
                return 0;
            }

            int paramValue;
            if (Int32.TryParse(valStr, out paramValue))
            {
                return paramValue;
            }

            return 0;
        }

        public async Task LoadParameters()
        {
            FactorEnrollmentParameter[] parameters = await FactorEnrollmentParameters();
            foreach (FactorEnrollmentParameter parameter in parameters)
            {
                // Keys are matched exactly, with case. A repeated key overwrites the earlier
                // value, and an absent key leaves the property unchanged.
                if (parameter.key.Equals(MinDigitsParamName))
                {
                    MinDigits = ParseParam(parameter.value);
                }
                else if (parameter.key.Equals(MinUniqueParamName))
                {
                    MinUnique = ParseParam(parameter.value);
                }
            }
        }

        public int MinDigits { get; private set; }
        public int MinUnique { get; private set; }
    }
}
