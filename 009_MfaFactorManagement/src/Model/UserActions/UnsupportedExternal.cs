/*
 * Shows the not-supported information for an external factor model under the more-info title.
 * Perform asks the model for its identifier, so FingerprintFactorModel gives
 * Common.Factors.Fingerprint and FaceFactorModel gives Common.Factors.Face.
 */
using MfaFactorManagement.Common;
using MfaFactorManagement.Model.Factors;
using System.Windows;

namespace MfaFactorManagement.Model.UserActions
{
    class UnsupportedExternal : IUserAction
    {
        readonly IExternalFactorModel _factorModel;

        public UnsupportedExternal(IExternalFactorModel factorModel)
        {
            _factorModel = factorModel;
        }

        public string LocalizedTitle
        {
            get
            {
                return Properties.Resources.Model_MoreInfo;
            }
        }

        /// <summary>
        /// The shown models implement FactorIdentifier explicitly, and it can be called here
        /// because the field is typed as the interface.
        /// </summary>
        public void Perform()
        {
            Diagnostics.Log("FactorManagement", Diagnostics.Severity.INFO, $"User clicked on unsupported {_factorModel.LocalizedName} message");
            (Application.Current as App).MainWindowNavigate(new MfaFactorManagement.Common.FactorNotSupported(_factorModel.FactorIdentifier()));
        }
    }
}
