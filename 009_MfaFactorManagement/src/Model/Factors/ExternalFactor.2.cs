/*
 * Adapts an externally supplied factor model to AFactor. The engine name, localized name, icon and
 * security enrollment type are all read from the model on each access. The preferred user action
 * is chosen from whether the factor is supported and enrolled.
 */
using System;
using System.Threading.Tasks;
using MfaFactorManagement.Model.UserActions;
using System.Windows.Media.Imaging;
using GALDEZO.MFA.Adapter;

namespace MfaFactorManagement.Model.Factors
{
    public class ExternalFactor : AFactor
    {
        private IExternalFactorModel _factorModel;

        public IExternalFactorModel FactorModel
        {
            get { return (_factorModel); }
        }

        public override string EngineName
        {
            // Calls into the model on every read, so a model that was never supplied fails here
            // and in the other delegating members.
            get { return (_factorModel.EngineName()); }
        }
        
        // return the external factor model's localized name
        public override string LocalizedName
        {
            get { return (_factorModel.LocalizedName); }
        }

        // return the external factor model's enrollment icon
        public override BitmapImage FactorIcon
        {
            // A new image is built on each read from the relative URI string that the model
            // returns.
            get { return (new BitmapImage(new Uri(_factorModel.EnrollmentIcon(), UriKind.Relative))); }
        }

        /// <summary>
        /// Only the getter is overridden. Setting the property runs the base setter, which does
        /// nothing.
        /// </summary>
        public override SecurityEnrollmentType SecurityEnrollmentType
        {
            get
            {
                return (_factorModel.SecurityEnrollmentType);
            }
        }

        public ExternalFactor(IExternalFactorModel factorModel)
        {
            _factorModel = factorModel;
        }

        public async override Task<IUserAction> GetPreferedUserAction()
        {
            IUserAction userAction = null;
            // Support is checked first, and enrollment is queried only for a supported factor. The
            // enroll action receives this wrapper, while the other two receive the bare model.
            if (!IsFactorSupported())
            {
                userAction = new UnsupportedExternal(_factorModel);
            }
            else if (await IsFactorEnrolled())
            {
                userAction = new UnenrollExternal(_factorModel);
            }
            else
            {
                userAction = new EnrollExternal(this);
            }

            return (userAction);
        }
    }
}
