/*
 * Runs the external-factor enrollment wizard. It starts on the landing page, runs the engine's
 * enrollment when the user asks, and then switches CurrentView or navigates elsewhere based on the
 * outcome. StartExtEnrollment and RecheckEnrollment each disable the main window and create an
 * EnrollFactor for the current Windows user and engine. Each then runs ExecuteAsync and passes its
 * return value and EnrollmentStatus to HandleEnrollResult. Errors are logged and lead to a failure
 * page, whose retry target is a new enrollment page for the same factor.
 */
using System;
using System.Threading.Tasks;
using GALDEZO.MFA.Adapter;
using MfaFactorManagement.Model.Factors;
using MfaFactorManagement.Common;
using System.Windows.Interop;
using System.Windows;
using System.Security.Principal;

using ViewClasses = MfaFactorManagement.ExternalEnroll.EngineEnrollment;
using MfaFactorManagement.ExternalEnroll.EngineEnrollment;

namespace MfaFactorManagement.ExternalEnroll
{
    internal class ExternalEnrollmentViewModel : ViewModelBase
    {
        private ExternalEngineEnrollBase currentView;

        public ExternalEngineEnrollBase CurrentView
        {
            get { return currentView; }
            // Raising the change lets the bound view swap to the new page model.
            set { currentView = value; OnPropertyChanged("CurrentView"); }
        }
        /// <summary>
        /// CurrentView changes the page inside this view, while navigator leaves it for the
        /// failure, not-supported or home page.
        /// </summary>
        private Navigator navigator;

        public string ExternalEnrollment_PageTitle { get { return _externalFactor.FactorModel.PageTitle(); } }
        
        public delegate void CheckEnrollmentStatusDelegate();

        readonly ExternalFactor _externalFactor;
        
        public ExternalEnrollmentViewModel(ExternalFactor externalFactor)
        {
            _externalFactor = externalFactor;
            navigator = new Navigator();            
            // The landing page's Enroll command calls StartExtEnrollment.
            CurrentView = new ViewClasses.LandingViewModel(StartExtEnrollment, _externalFactor);
            
        }       

        /// <summary>
        /// Both catches take every exception, so none escapes this async void method.
        /// </summary>
        private async void StartExtEnrollment()
        {

            // Input stays blocked for the whole run and is restored after the try block or either
            // catch.
            Application.Current.MainWindow.IsEnabled = false;
            // Invoke the enrollment module.
            try
            {
                // The main window's handle is passed to the engine in UiContext.
                using (EnrollFactor check = new EnrollFactor(
                    WindowsIdentity.GetCurrent().User,
                    _externalFactor.EngineName,
                    new UiContext() { hwnd = new WindowInteropHelper(Application.Current.MainWindow).Handle }))
                {
                    Task<int> checktask = check.ExecuteAsync();
                    // If the first wait returns true, the result is handled at once and no
                    // progress page appears. Otherwise the progress page is shown and a second
                    // wait runs before the result is read.
                    UITiming timing = new UITiming(200 /*poll time*/, 2000 /*display time*/, checktask);

                    if ( await timing.wait())
                    {
                        HandleEnrollResult(checktask.Result, check.EnrollmentStatus);
                    }
                    else
                    {
                        CurrentView = new PerformingEnrollmentViewModel(_externalFactor.FactorModel);
                        await timing.wait();
                        HandleEnrollResult(checktask.Result, check.EnrollmentStatus);
                    }
                }
            }
            catch (EngineError ex)
            {
                // Failed for some known reason.Log it.
                Diagnostics.Log(_externalFactor.EngineName, Diagnostics.Severity.FAILURE,
                    $"Engine error while enrolling {_externalFactor.EngineName}: {ex.Message}");
                FailurePage failPage = MakeFailurePage();
                // A known engine failure carries its own error code to the failure page.
                failPage.ErrorCode = ex.ErrorCode;
                navigator.Navigate(failPage);
            }
            catch (Exception ex)
            {
                // Failed for mysterious reasons. Not much value in showing the exception.
                Diagnostics.Log(_externalFactor.EngineName, Diagnostics.Severity.FAILURE,
                    $"Exception while enrolling {_externalFactor.EngineName}: {ex.Message}");
                // An unknown failure shows the page with no error code set.
                navigator.Navigate( MakeFailurePage());
            }

            Application.Current.MainWindow.IsEnabled = true;
        }

        /// <summary>
        /// The order of checks is Unsupported, then InProgress, then Enrolled. Any other status
        /// goes to a failure page that uses the engine's return value as its error code. The again
        /// flag becomes the retry page's AlreadyShown.
        /// </summary>
        private void HandleEnrollResult(int result, FactorEnrollmentStatus status, bool again = false )
        {
            if ( status == FactorEnrollmentStatus.Unsupported)
            {
                navigator.Navigate(new FactorNotSupported(_externalFactor.FactorModel.FactorIdentifier()));
                return;
            }
            if ( status == FactorEnrollmentStatus.InProgress)
            {
                // MFA Enrollment indendent-engines NOT connected
                CurrentView = new EnrollExternalViewModel(RecheckEnrollment, _externalFactor, again);
                return;
            }
            if ( status == FactorEnrollmentStatus.Enrolled)
            {
                // Other listeners are signalled before the success page appears.
                ExternalEvents.SignalFactorEnrolled();
                CurrentView = new SuccessViewModel(navigator.NavigateHome, _externalFactor.FactorModel);
            } else
            {
                FailurePage failPage = MakeFailurePage();
                failPage.ErrorCode = result;
                navigator.Navigate(failPage);
            }
        }

        /// <summary>
        /// This runs from the retry page and repeats the enrollment call. Unlike the first run, it
        /// shows the progress page at once.
        /// </summary>
        private async void RecheckEnrollment()
        {
            Application.Current.MainWindow.IsEnabled = false;

            try
            {
                using (EnrollFactor check = new EnrollFactor(
                    WindowsIdentity.GetCurrent().User,
                    _externalFactor.EngineName,
                    new UiContext() { hwnd = new WindowInteropHelper(Application.Current.MainWindow).Handle }))
                {
                    Task<int> checktask = check.ExecuteAsync();
                    CurrentView = new PerformingEnrollmentViewModel(_externalFactor.FactorModel);
                    // This waits for the engine and also for at least 2000 ms, so the progress
                    // page stays up for at least two seconds.
                    await Task.WhenAll(checktask, Task.Delay(2000));
                    new UITiming(200 /*poll time*/, 2000 /*display time*/, checktask);
                    // Passing true marks any further retry page as already shown.
                    HandleEnrollResult(checktask.Result, check.EnrollmentStatus, true);
                }
            }
            catch (EngineError ex)
            {
                // Failed for some known reason.Log it.
                Diagnostics.Log(_externalFactor.EngineName, Diagnostics.Severity.FAILURE,
                    $"Engine error while enrolling {_externalFactor.EngineName}: {ex.Message}");
                FailurePage failPage = MakeFailurePage();
                failPage.ErrorCode = ex.ErrorCode;
                navigator.Navigate(failPage);
            }
            catch (Exception ex)
            {
                // Failed for mysterious reasons. Not much value in showing the exception.
                Diagnostics.Log(_externalFactor.EngineName, Diagnostics.Severity.FAILURE,
                    $"Exception while enrolling {_externalFactor.EngineName}: {ex.Message}");
                navigator.Navigate(MakeFailurePage());
            }

            Application.Current.MainWindow.IsEnabled = true;
        }

        /// <summary>
        /// Callers set ErrorCode on the result when a code is known. Try again opens a new
        /// enrollment page for the same factor.
        /// </summary>
        private FailurePage MakeFailurePage()
        {
            FailurePage failPage = new FailurePage ( FailurePage.EnrollmentStatus.NotEnrolled )
            {
                Heading = _externalFactor.FactorModel.EngineEnrollmentPageTitle(),
                Description = _externalFactor.FactorModel.EngineEnrollmentFailureDescription(),
                TryAgainPage = new ExternalEnrollment(_externalFactor)
            };
            return failPage;
        }
    }
}
