/*
 * Two VPN login actions that share the icon and localized name and differ only in the engine name
 * used for adapter lookups.
 */
using System.Windows.Media.Imaging;

namespace MfaFactorManagement.Model.Actions
{
    class VPNLogin : AAction
    {
        public override BitmapImage Icon
        {
            get { return (new BitmapImage(new System.Uri("/MfaFactorManagement;component/Graphics/login-vpn.png", System.UriKind.Relative))); }
        }

        public override string EngineName
        {
            get { return ("VPNLogin"); }
        }

        public override string LocalizedName
        {
            get { return (Properties.Resources.Model_Action_VPNLogin_Name); }
        }
    }

    /// <summary>
    /// Inherits everything from VPNLogin except the engine name, so both appear under the same
    /// displayed name.
    /// </summary>
    class Unattended_VPNLogin : VPNLogin
    {
        public override string EngineName
        {
            get { return ("Unattended_VPNLogin"); }
        }
    }
}
