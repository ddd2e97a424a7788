/*
 * Detects another running instance through a named mutex that processes in the same session share,
 * via the Local prefix. CheckMutex tries to take the mutex without waiting: true means this thread
 * now owns it, false means another holder has it.
 */
using System.Threading;

namespace MfaFactorManagement
{
    internal class SingleMutexHandler
    {
        public static Mutex appSingleton = new Mutex(false, "Local\\BE11EF22-E829-4C49-9A2A-612754A91658");
         
        public static bool CheckMutex()
        {
            try
            {
                if (appSingleton.WaitOne(0, false))
                {
                    return true;
                }
                return false;
            }
            catch (AbandonedMutexException AME)
            {
                // An abandoned mutex is still acquired by this thread, so running is allowed. Any
                // other failure also returns true.
                Diagnostics.Log("FactorManagement", Diagnostics.Severity.FAILURE, "Error while checking if the App is already running. A thread exited without releasing a mutex,  with message " + AME.Message);
                return true;
            }
            catch (System.Exception ex)
            {
                Diagnostics.Log("FactorManagement", Diagnostics.Severity.FAILURE, "Error while checking if the App is already running. With message " + ex.Message);
                return true;
            }
        }
    }
}
