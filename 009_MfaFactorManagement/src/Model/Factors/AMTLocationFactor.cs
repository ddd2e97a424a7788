/*
 * Describes the AMT location factor for the factor list: a fixed engine name, a localized name, an
 * icon, and the action a factor tile should offer. GetPreferedUserAction asks for the enrollment
 * state only after support is confirmed, so it yields UnsupportedAMT, ShowAMTInfo or EnrollAMT.
 */
using System;
using System.Windows.Media.Imaging;

namespace MfaFactorManagement.Model.Factors
{
    class AMTLocationFactor : AFactor
    {
        public override string EngineName
        {
            get
            {
                return "AMTLocation";
            }
        }

        public override string LocalizedName
        {
            get
            {
                return Properties.Resources.Model_Factor_AMTLocation_Name;
            }
        }

        public override async System.Threading.Tasks.Task<IUserAction> GetPreferedUserAction()
        {
            IUserAction action = null;

            if (!IsFactorSupported())
            {
                action = new UserActions.UnsupportedAMT();
            }
            else
            {
                var isEnrolled = await IsFactorEnrolled();
                if (isEnrolled)
                {
                    action = new UserActions.ShowAMTInfo();
                }
                else
                {
                    action = new UserActions.EnrollAMT();
                }
            }

            return action;
        }

        public override BitmapImage FactorIcon
        {
            get
            {
                // Each read builds a new BitmapImage from the packaged resource path.
                return new BitmapImage(new Uri("/MfaFactorManagement;component/Graphics/amtlocation.png", UriKind.Relative));
            }
        }
    }
}
