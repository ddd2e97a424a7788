/*
 * Runs the external enrollment flow for one factor. It starts on the landing view, whose Enroll
 * command launches an engine enrollment check for the current Windows user. The check's status
 * then either swaps CurrentView to another step view, or, for unsupported factors and failures,
 * hands off to the navigator. A not-enrolled result shows a retry view whose command runs
 * RecheckEnrollment, and that result goes through the same HandleEnrollResult dispatch. Exceptions
 * are logged and turned into a failure page whose Try Again restarts enrollment from the
 * beginning.
 */
using MfaFactorManagement.Common;
using MfaFactorManagement.ExternalEnroll.EngineEnrollment;
using MfaFactorManagement.Model.Factors;
using System;
using System.Security.Principal;
using System.Threading.Tasks;

namespace MfaFactorManagement.ExternalEnroll
{
    // Contains all code for external enrolling.
    class ExternalEnrollmentViewModel : ViewModelBase
    {
        ExternalEngineEnrollBase currentView;

        public ExternalEngineEnrollBase CurrentView
        {
            get
            {
                return currentView;
            }
            set
            {
                currentView = value;
                // The step views are bound through CurrentView, so every swap must raise this
                // notification.
                OnPropertyChanged("CurrentView");
            }
        }
        /// <summary>
        /// Used for pages outside this flow's CurrentView: failure, not-supported and home.
        /// </summary>
        private Navigator navigator;
        private readonly ExternalFactor _externalFactor;

        public string ExternalEnrollment_PageTitle
        {
            get { return _externalFactor.FactorModel.PageTitle(); }
        }

        public ExternalEnrollmentViewModel(ExternalFactor externalFactor)
        {
            _externalFactor = externalFactor;
            navigator = new Navigator();
            // The landing view's Enroll command is wired to StartExtEnrollment, so nothing runs
            // until the user clicks it.
            CurrentView = new LandingViewModel(StartExtEnrollment, _externalFactor);
        }

        
        /// <summary>
        /// The check object is disposed when the block ends, after its result and status have been
        /// handled.
        /// </summary>
        private async void StartExtEnrollment()
        {
            try
            {
                using (GALDEZO.MFA.Adapter.EnrollFactor check =
                                   new GALDEZO.MFA.Adapter.EnrollFactor(WindowsIdentity.GetCurrent().User, _externalFactor.EngineName, new GALDEZO.MFA.Adapter.UiContext()))
                {
                    var checktask = check.ExecuteAsync();
                    var timing = new UITiming(200, 2000, checktask);
                    var taskCompleted = await timing.wait();
                    // If the task finishes within the first wait, the progress view is skipped
                    // altogether.
                    if (taskCompleted)
                    {
                        HandleEnrollResult(checktask.Result, check.EnrollmentStatus);
                    }
                    else
                    {
                        // Otherwise the progress view is shown, and the result is read only after
                        // a second wait on the same timing object.
                        CurrentView = new PerformingEnrollmentViewModel(_externalFactor.FactorModel);
                        await timing.wait();
                        HandleEnrollResult(checktask.Result, check.EnrollmentStatus);
                    }
                }
            } 
            catch (EngineError err)
            {
                // Engine errors keep their own ErrorCode on the failure page, while other
                // exceptions give a page without one.
                Diagnostics.Log(
                    _externalFactor.EngineName,
                    Diagnostics.Severity.FAILURE,
                    String.Format("Engine error while enrolling {0}: {1}", _externalFactor.EngineName, err.Message));
                var fail = MakeFailurePage();
                fail.ErrorCode = err.ErrorCode;
                navigator.Navigate(fail);
            }
            catch (Exception exc)
            {
                Diagnostics.Log(_externalFactor.EngineName,
                    Diagnostics.Severity.FAILURE,
                    String.Format("Exception while enrolling {0}: {1}", _externalFactor.EngineName, exc.Message));

                navigator.Navigate(MakeFailurePage());
            }
        }

        /// <summary>
        /// Picks the next step from the enrollment status. again is passed on as AlreadyShown:
        /// false from the first check, true from a recheck.
        /// </summary>
        private void HandleEnrollResult(int result, GALDEZO.MFA.Adapter.FactorEnrollmentStatus status, bool again = false)

        {
            if (status == GALDEZO.MFA.Adapter.FactorEnrollmentStatus.NOT_SUPPORTED)
            {
                navigator.Navigate(new FactorNotSupported(_externalFactor.FactorModel.FactorIdentifier()));
            }
            else if (status == GALDEZO.MFA.Adapter.FactorEnrollmentStatus.NOT_ENROLLED)
            {
                CurrentView = new EnrollExternalViewModel(RecheckEnrollment, _externalFactor, again);
            }
            else if (status == GALDEZO.MFA.Adapter.FactorEnrollmentStatus.ENROLLED)
            {
                ExternalEvents.SignalFactorEnrolled();
                CurrentView = new SuccessViewModel(navigator.NavigateHome, _externalFactor.FactorModel);
            }
            else
            {
                var fail = MakeFailurePage();
                // Any status other than the three handled above shows the failure page, carrying
                // the check's integer result as its error code.
                fail.ErrorCode = result;
                navigator.Navigate(fail);
            }
        }

        /// <summary>
        /// The progress view is shown at once here because the user has just asked for a retry.
        /// </summary>
        private async void RecheckEnrollment()
        {
            try
            {
                using (GALDEZO.MFA.Adapter.EnrollFactor check =
                                   new GALDEZO.MFA.Adapter.EnrollFactor(WindowsIdentity.GetCurrent().User, _externalFactor.EngineName, new GALDEZO.MFA.Adapter.UiContext()))
                {
                    var checktask = check.ExecuteAsync();
                    CurrentView = new PerformingEnrollmentViewModel(_externalFactor.FactorModel);
                    // This keeps the progress view up for at least 2000 ms, even if the check
                    // returns sooner. A faulted check rethrows here and is handled by the catch
                    // blocks below.
                    await Task.WhenAll(checktask, Task.Delay(2000));
                    var timing = new UITiming(200, 2000, checktask);
                    HandleEnrollResult(checktask.Result, check.EnrollmentStatus,true);

                }
            }
            catch (EngineError err)
            {
                Diagnostics.Log(
                           _externalFactor.EngineName,
                           Diagnostics.Severity.FAILURE,
                           String.Format("Engine error while enrolling {0}: {1}", _externalFactor.EngineName, err.Message));

                var fail = MakeFailurePage();
                fail.ErrorCode = err.ErrorCode;
                navigator.Navigate(fail);
            }
            catch (Exception exc)
            {
                Diagnostics.Log(_externalFactor.EngineName,
                    Diagnostics.Severity.FAILURE,
                    String.Format("Exception while enrolling {0}: {1}", _externalFactor.EngineName, exc.Message));

                navigator.Navigate(MakeFailurePage());
            }

        }

        /// <summary>
        /// Each call builds a new failure page whose TryAgainPage is a new ExternalEnrollment for
        /// the same factor, so a retry starts at the landing step.
        /// </summary>
        private FailurePage MakeFailurePage()
        {
            return new FailurePage(FailurePage.EnrollmentStatus.NotEnrolled)
            {
                Heading =  _externalFactor.FactorModel.EngineEnrollmentPageTitle(),
                Description = _externalFactor.FactorModel.EngineEnrollmentFailureDescription(),
                TryAgainPage = new ExternalEnrollment(_externalFactor)
            };
        }

        public delegate void CheckEnrollmentStatusDelegate();

    }
}
