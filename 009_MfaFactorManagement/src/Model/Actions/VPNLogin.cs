/*
 * Defines the VPN login action and an unattended variant of it.
 */
using MfaFactorManagement.Common;
using MfaFactorManagement.Model.Factors;
using MfaFactorManagement.Properties;
using System;
using System.Windows.Media.Imaging;

namespace MfaFactorManagement.Model.Actions
{
    class VPNLogin : AAction
    {
        public override BitmapImage Icon
        {
            get { return new BitmapImage(new Uri("/MfaFactorManagement;component/Graphics/login-vpn.png", UriKind.Relative)); }
        }

        public override string EngineName
        {
            get
            {
                return "VPNLogin";
            }
        }

        public override string LocalizedName
        {
            get
            {
                return Resources.Model_Action_VPNLogin_Name;
            }
        }
    }

    /// <summary>
    /// Inherits the VPN icon and title but reports its own engine name, so its policy data, factor
    /// sets and certificate status are looked up separately while it looks the same in lists.
    /// </summary>
    class Unattended_VPNLogin : VPNLogin
    {
        public override string EngineName
        {
            get
            {
                return "Unattended_VPNLogin";
            }
        }
    }

}
