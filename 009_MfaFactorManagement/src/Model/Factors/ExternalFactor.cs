/*
 * Adapts a pluggable IExternalFactorModel to the factor base class. Name, title, security type and
 * icon come from the model, while enrollment state and parameters come from the base class's
 * cached discovery calls. LoadParameters passes those parameters back into the model, which may
 * change the text it later returns.
 */
using MfaFactorManagement.Model.UserActions;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using GALDEZO.MFA.Adapter;

namespace MfaFactorManagement.Model.Factors
{
    public class ExternalFactor : AFactor
    {
        private IExternalFactorModel _factorModel;
        public IExternalFactorModel FactorModel { get { return _factorModel; } }

        public override string EngineName { get { return _factorModel.EngineName(); } }

        public override string LocalizedName { get { return _factorModel.LocalizedName; } }

        public override SecurityEnrollmentType SecurityEnrollmentType { get { return _factorModel.SecurityEnrollmentType; } }


        public ExternalFactor(IExternalFactorModel factorModel)
        {
            _factorModel = factorModel;
        }

        /// <summary>
        /// Retrieves the engine's enrollment parameters from the discovery API and
        /// applies them to the factor model. Those parameters determine various
        /// behaviors and appearances for the external factor.
        /// </summary>
        public async Task LoadParameters()
        {
            // The base class caches this after the first fetch, so calling LoadParameters again
            // reuses the same array.
            FactorEnrollmentParameter[] parameters = await FactorEnrollmentParameters();
            _factorModel.SetFactorParametersFromDiscoveryAPI(parameters);
        }

        public async override Task<IUserAction> GetPreferedUserAction()
        {
            IUserAction preferedAction = null;
            // Support is checked first, so an unsupported factor gets the unsupported action even
            // if it is enrolled. FactorData must already be set because IsFactorSupported reads
            // it.
            if (!IsFactorSupported())
            {
                preferedAction = new UnsupportedExternal(_factorModel);
            }
            else if (await IsFactorEnrolled())
            {
                preferedAction = new UnenrollExternal(_factorModel);
            }
            else
            {
                preferedAction = new EnrollExternal(this);
            }

            return preferedAction;
        }

        public override BitmapImage FactorIcon { get { return new BitmapImage(new System.Uri(_factorModel.EnrollmentIcon(),System.UriKind.Relative)); } }
    }
}
