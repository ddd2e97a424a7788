/*
 * The PIN factor, with a fixed engine name, a localized name and a PIN-pad icon. It picks an
 * unsupported, re-enroll or enroll action from the factor's support and enrollment state.
 */
using System;
using System.Threading.Tasks;
using MfaFactorManagement.Model.UserActions;
using System.Windows.Media.Imaging;
using MfaFactorManagement.Log;

namespace MfaFactorManagement.Model.Factors
{
    class PinFactor : AFactor
    {
        public override string EngineName
        {
            get { return(factorDeclarationName()); }
        }

        /// <summary>
        /// Being static, this lets other code get the engine name without creating a PinFactor.
        /// </summary>
        public static string factorDeclarationName()
        {
            return "PtdFactor_Decl";
        }

        public override string LocalizedName
        {
            get { return (MfaFactorManagement.Properties.Resources.Model_Factor_PIN_Name); }
        }
        
        public override async Task<IUserAction> GetPreferedUserAction()
        {
            IUserAction userAction = null;
            // An enrolled PIN leads to re-enrollment rather than removal, which differs from
            // ExternalFactor.
            if (!IsFactorSupported())
            {
                userAction = new UnsupportedPIN();
            }
            else if (await IsFactorEnrolled())
            {
                userAction = new ReenrollPIN();
            }
            else
            {
                userAction = new EnrollPIN();
            }

            return (userAction);
        }

        public override BitmapImage FactorIcon
        {
            get { return (new BitmapImage(new Uri("/MfaFactorManagement;component/Graphics/pin_pad.png", UriKind.Relative))); }
        }
    }
}
