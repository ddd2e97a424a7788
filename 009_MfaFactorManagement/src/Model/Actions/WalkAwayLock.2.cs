/*
 * An action identified only by its engine name: it has no icon and no localized name, and Shown
 * returns false.
 */
using System.Windows.Media.Imaging;

namespace MfaFactorManagement.Model.Actions
{
    class WalkAwayLock : AAction
    {
        public override BitmapImage Icon
        {
            // Null is safe here only because Shown is false.
            get { return (null); }
        }

        public override string EngineName
        {
            get { return ("WalkAwayLock"); }
        }

        public override string LocalizedName
        {
            get { return (null); }
        }

        public override bool Shown
        {
            get
            {
                return (false);
            }
        }
    }
}
