using System;
using System.Linq;
using System.Threading.Tasks;

namespace MfaFactorManagement.BluetoothEnroll.Pairing
{
    class BluetoothPairingAsync : IDisposable
    {
        /// <summary>
        /// The dispatcher is captured when the object is created, so it must be constructed on the
        /// UI thread.
        /// </summary>
        System.Windows.Threading.Dispatcher dispatcher;

        // WinRT implementation, used for pairing, graceful abort and authentication
        CppInterface.BluetoothPairingSync pairing;

        // Function pointer to the main program's authentication process
        CppInterface.BluetoothPairingSync.AuthenticationHandler authenticationHandler;

        // Constructor, bind delegates and create pairing object
        public BluetoothPairingAsync(CppInterface.BluetoothPairingSync.AuthenticationHandler authenticationHandler)
        {
            dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            this.authenticationHandler = authenticationHandler;
            pairing = new CppInterface.BluetoothPairingSync(BounceAuthenticationHandler);
        }

        /// <summary>
        /// Handler that dispatches the authentication events to the main thread
        /// </summary>
        /// <param name="data">Data from the Pairing request</param>
        private void BounceAuthenticationHandler(CppInterface.BluetoothPairingSync.PairingData data)
        {
            // BeginInvoke queues the handler and returns at once, so the native pairing callback
            // does not wait for the user's answer.
            dispatcher.BeginInvoke(authenticationHandler, new object[] { data });
        }

        /// <summary>
        /// Call CppInterface.BluetoothPairingSync.Pair in another Task/Thread
        /// </summary>
        /// <param name="device">The Device to Pair with</param>
        /// <returns>Result</returns>
        public Task<uint> PairAsync(GALDEZO.MFA.Adapter.BluetoothDevice device)
        {
            // Pair blocks, so it runs on a pool thread to keep the UI responsive.
            var task = Task.Run<uint>(() =>
            {
                return pairing.Pair(device);
            });
            return task;
        }

        /// <summary>
        /// Call CppInterface.BluetoothPairingSync.SendAuthenticationResponse in another Task/Thread
        /// </summary>
        /// <param name="authenticate">Bool value from the User Choice</param>
        /// <returns>Task</returns>
        public Task SendAuthenticationResponseAsync(bool authenticate)
        {
            var task = Task.Run(() =>
            {
                pairing.SendAuthenticationResponse(authenticate);
            });
            return task;
        }

        /// <summary>
        /// Call CppInterface.BluetoothPairingSync.Abort
        /// 
        /// <note>This method does not get called on the main thread, as the mutex is held during pairing!</note>
        /// </summary>
        public void Abort()
        {
            // Called directly, not through Task.Run, so the caller picks the thread.
            pairing.Abort();
        }

        public void Dispose()
        {
            // Pairing calls run in tasks, so disposing while PairAsync is still running races with
            // them.
            pairing.Dispose();
        }
    }
}
