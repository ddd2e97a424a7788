/*
 * AMTLocationFactor offers this action when the factor is enrolled. Its title is the more-info
 * text, and Perform opens the AMT landing page in its show-info mode.
 */
using MfaFactorManagement.AMTLocation;
using System.Windows;

namespace MfaFactorManagement.Model.UserActions
{
    class ShowAMTInfo : IUserAction
    {
        public string LocalizedTitle
        {
            get
            {
                return Properties.Resources.Model_MoreInfo;
            }
        }

        public void Perform()
        {
            Diagnostics.Log("FactorManagement", Diagnostics.Severity.INFO, "User wants to see info about the AMT factor");
            (Application.Current as App).MainWindowNavigate(new MfaFactorManagement.AMTLocation.Landing(PageType.ShowInfo));
        }
    }
}
