/*
 * Defines the Windows sign-on action under the fixed engine name "OSLogin", which the base class
 * uses for its discovery and certificate lookups, and adds a note shown beside the action.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using MfaFactorManagement.Model.Factors;
using MfaFactorManagement.Properties;
using MfaFactorManagement.Common;

namespace MfaFactorManagement.Model.Actions
{
    class OSLogin : AAction
    {
        public override BitmapImage Icon
        {
            get { return new BitmapImage(new Uri("/MfaFactorManagement;component/Graphics/login-windows.png", UriKind.Relative)); }
        }

        public override string EngineName
        {
            get
            {
                return "OSLogin";
            }
        }

        public override string LocalizedName
        {
            get 
            {
                return Resources.Model_Action_OSLogin_Name;
            }
        }

        public override UIElement AdditionalInfoControl
        {
            get
            {
                // A new TextBlock is built on each read. Its style comes from the application's
                // "SmallText" resource and ends up null if that entry is missing or is not a
                // Style, so Application.Current must exist.
                return new TextBlock()
                {
                    Text = Resources.FactorStatus_Action_OSLogin_MustLogin1Time,
                    Style = Application.Current.Resources["SmallText"] as Style
                };
            }
        }
    }
}
