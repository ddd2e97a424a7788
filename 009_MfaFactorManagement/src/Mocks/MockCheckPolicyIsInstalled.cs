/*
 * Reports a policy installation status that changes only when a caller assigns it. ExecuteAsync
 * checks nothing: it finishes with 0 after about 1.5 seconds.
 */
using GALDEZO.MFA.Adapter;
using MfaFactorManagement.Log;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace MfaFactorManagement.Mocks
{
    public class MockCheckPolicyIsInstalled : IDisposable
    {
        /// <summary>
        /// A caller that reads the status before any assignment sees SOME_FACTORS.
        /// </summary>
        private PolicyInstallationStatus _installationStatus = PolicyInstallationStatus.SOME_FACTORS;

        public PolicyInstallationStatus InstallationStatus
        {
            get
            {
                return (_installationStatus);
            }
            set
            {
                _installationStatus = value;
            }
        }

        public async Task<int> ExecuteAsync()
        {
            return await Task.Run(async () => { await Task.Delay(1500); return 0; });
        }

        public void Dispose()
        {
        }
    }
}
