/*
 * The operating-system login action: a fixed engine name, a localized name from resources, the
 * Windows login icon, and an extra note shown to the user.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace MfaFactorManagement.Model.Actions
{
    class OSLogin : AAction
    {
        public override BitmapImage Icon
        {
            get { return (new BitmapImage(new System.Uri("/MfaFactorManagement;component/Graphics/login-windows.png", System.UriKind.Relative))); }
        }

        public override string EngineName
        {
            get { return ("OSLogin"); }
        }

        public override string LocalizedName
        {
            get { return (Properties.Resources.Model_Action_OSLogin_Name); }
        }

        public override UIElement AdditionalInfoControl
        {
            get
            {
                // A new TextBlock is built on each read, so every caller gets its own element.
                TextBlock tb = new TextBlock();
                tb.Text = Properties.Resources.FactorStatus_Action_OSLogin_MustLogin1Time;
                // If the application has no "SmallText" resource, or that resource is not a Style,
                // the "as" cast gives null and the TextBlock keeps its default style.
                tb.Style = Application.Current.Resources["SmallText"] as Style;

                return (tb);
            }
        }
    }
}
