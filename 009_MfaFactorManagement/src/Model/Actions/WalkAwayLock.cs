/*
 * Defines an internal action whose Shown is false, so it is kept out of lists; it has no icon or
 * title.
 */
using System.Windows.Media.Imaging;

namespace MfaFactorManagement.Model.Actions
{
    class WalkAwayLock : AAction
    {
        public override BitmapImage Icon { get { return null; } }

        public override string EngineName { get { return "WalkAwayLock"; } }

        public override string LocalizedName{ get { return null; } }

        public override bool Shown { get { return false; } }
    }
}
