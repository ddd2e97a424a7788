/*
 * Runs AMT location enrollment for the current Windows user as soon as the page loads, then moves
 * to a success page or a failure page. EnrollAMTLocation builds the engine action from the current
 * user's SID and the factor's engine name, awaits it, and judges the returned code. Every failure
 * path, whether a failing code or a thrown exception, reuses one failure page whose Try Again
 * button leads back to the enroll landing page.
 */
using MfaFactorManagement.Common;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MfaFactorManagement.AMTLocation
{
    /// <summary>
    /// Interaction logic for Enrolling.xaml
    /// </summary>
    public partial class Enrolling : Page
    {
        Navigator navigator = new Navigator();

        public Enrolling()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The returned task is not awaited here; EnrollAMTLocation catches its own exceptions
            // and does all navigation itself.
            EnrollAMTLocation();
        }

        private async Task EnrollAMTLocation()
        {
            // Built before the try so the failing-code branch and both catch blocks show the same
            // heading, text and retry target.
            FailurePage failurePage = new FailurePage(FailurePage.EnrollmentStatus.NotEnrolled);
            failurePage.Heading = Properties.Resources.AMTLocation_Title;
            failurePage.Description = Properties.Resources.AMTLocation_Enroll_Failed;
            failurePage.TryAgainPage = new Landing(PageType.EnrollLanding);
            try
            {
                Model.Factors.AMTLocationFactor factor = new Model.Factors.AMTLocationFactor();
                using (GALDEZO.MFA.Adapter.EnrollFactor action = new GALDEZO.MFA.Adapter.EnrollFactor(System.Security.Principal.WindowsIdentity.GetCurrent().User, factor.EngineName, null))
                {                    
                    int result = await action.ExecuteAsync();
                    if (GALDEZO.MFA.Adapter.SuccessCode.IsSuccessCode(result))
                    {
                        ExternalEvents.SignalFactorEnrolled();
                        navigator.Navigate(new Success());
                    }
                    else
                    {
                        // X8 writes the code as eight uppercase hex digits, so 5 is logged as
                        // 00000005 and -1 as FFFFFFFF.
                        Diagnostics.Log("AMTLocation", Diagnostics.Severity.FAILURE, string.Format("Engine error while enrolling AMTLocation: {0:X8}",result));
                        failurePage.ErrorCode = result;
                        navigator.Navigate(failurePage);
                    }
                }
            }
            catch (EngineError ex)
            {
                Diagnostics.Log("AMTLocation", Diagnostics.Severity.FAILURE, "Engine error while enrolling AMTLocation: " + ex.Message);
                // Engine exceptions carry their own code, so the failure page can show its
                // localized detail; the general catch below has no code and leaves the detail
                // hidden.
                failurePage.ErrorCode = ex.ErrorCode;
                navigator.Navigate(failurePage);
            }
            catch (Exception ex)
            {
                Diagnostics.Log("AMTLocation", Diagnostics.Severity.FAILURE, "Error while enrolling AMTLocation: " + ex.Message);
                navigator.Navigate(failurePage);
            }
        }
    }
}
