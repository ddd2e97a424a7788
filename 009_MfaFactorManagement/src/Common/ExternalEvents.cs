/*
 * Signals that the set of enrolled factors changed, and waits for the engine to come back, through
 * named operating-system wait events. Each signal sets a process-wide local auto-reset event and
 * then tries a global one. A failure to reach a global event is logged as a warning and not
 * thrown, so a missing listener does not break the calling flow.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MfaFactorManagement.Common
{
    class ExternalEvents
    {
        public static void SignalFactorEnrolled()
        {
            Diagnostics.Log("EventSignalling", Diagnostics.Severity.DEBUG,
                "Signalling local factor enrolled.");
            m_local_factor_enrollment_changed_event.Set();
            try
            {
                // OpenExisting does not create the event, so it throws when no other process has
                // made it; the catch below turns that into a warning.
                using (EventWaitHandle factor_enrolled =
                            EventWaitHandle.OpenExisting("Global\\IAFactorManagementFactorEnrolledEvent"))
                {
                    Diagnostics.Log("EventSignalling", Diagnostics.Severity.DEBUG,
                        "Signalling global factor enrolled.");
                    factor_enrolled.Set();
                    factor_enrolled.Close();
                }
            }
            catch (Exception e)
            {
                Diagnostics.Log("EventSignalling", Diagnostics.Severity.WARNING,
                    "Unable to attach to global factor enrolled event: " + e.Message);
            }
        }

        public static void SignalFactorUnenrolled()
        {
            Diagnostics.Log("EventSignalling", Diagnostics.Severity.DEBUG,
                "Signalling local factor unenrolled.");
            m_local_factor_enrollment_changed_event.Set();
            try
            {
                // Opens the same global event name as SignalFactorEnrolled, so a listener gets one
                // change signal for both enrollment and unenrollment.
                using (EventWaitHandle factor_unenrolled =
                            EventWaitHandle.OpenExisting("Global\\IAFactorManagementFactorEnrolledEvent"))
                {
                    Diagnostics.Log("EventSignalling", Diagnostics.Severity.DEBUG,
                        "Signalling global factor unenrolled.");
                    factor_unenrolled.Set();
                    factor_unenrolled.Close();
                }
            }
            catch (Exception e)
            {
                Diagnostics.Log("EventSignalling", Diagnostics.Severity.WARNING,
                    "Unable to attach to global factor unenrolled event: " + e.Message);
            }
        }

        public static void SignalBluetoothUnenrolled()
        {
            try
            {
                // Unlike the two methods above, this constructor creates the event if it does not
                // exist yet, so the Set does not depend on a listener having started first.
                using (EventWaitHandle bt = new EventWaitHandle(false, EventResetMode.AutoReset, "Global\\IAFactorManagementBluetoothUnenrollFinishedEvent"))
                {
                    Diagnostics.Log("EventSignalling", Diagnostics.Severity.DEBUG, "Signalling bluetooth unenrolled.");
                    bt.Set();
                }
            }
            catch (Exception e)
            {
                Diagnostics.Log("EventSignalling", Diagnostics.Severity.WARNING,
                    "Unable to attach to global bluetooth unenroll finished event: " + e.Message);
            }
        }

        /// <summary>
        /// Returns a task that ends when the engine-ready event is set or after
        /// maximum_milliseconds, whichever comes first; the default of 150000 ms is 2.5 minutes.
        /// The task does not report which of the two happened. If the event cannot be created or
        /// opened, the catch falls through to a plain delay of the full time.
        /// </summary>
        public static Task WaitForEngineReady(int maximum_milliseconds = 150000)
        {
            try
            {
                Diagnostics.Log("EventSignalling", Diagnostics.Severity.DEBUG, "Waiting for engine to restart.");
                EventWaitHandle engine_ready = new EventWaitHandle(false, EventResetMode.AutoReset, "Global\\IAFactorManagementEngineReadyEvent");
                return Task.Run(() =>
                {
                    engine_ready.WaitOne(maximum_milliseconds);
                    engine_ready.Dispose();
                    Diagnostics.Log("EventSignalling", Diagnostics.Severity.DEBUG, "Tiggered or timed out.");
                });
            }
            catch (Exception e)
            {
                Diagnostics.Log("EventSignalling", Diagnostics.Severity.WARNING,
                    "Unable to attach to global engine ready event, waiting 2.5 minutes: " + e.Message);
            }
            return Task.Delay(maximum_milliseconds);
        }

        /// <summary>
        /// Created during static initialization and never disposed, so it stays open while the
        /// process runs; it starts unsignaled and resets after releasing one waiter.
        /// </summary>
        private static EventWaitHandle m_local_factor_enrollment_changed_event =
            new EventWaitHandle(false, EventResetMode.AutoReset, "Local\\IAFactorManagementFactorEnrolledEvent");
    }
}
