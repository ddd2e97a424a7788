/*
 * Wraps the blocking pairing object so the UI can await it. Pairing and authentication responses
 * run on thread-pool tasks, while authentication requests raised during pairing are posted back to
 * the thread that created this object.
 */
using System.Threading.Tasks;
using CppInterface;
using GALDEZO.MFA.Adapter;
using System.Windows.Threading;
using System;

namespace MfaFactorManagement.BluetoothEnroll.Pairing
{
    class BluetoothPairingAsync : IDisposable
    {
        private Dispatcher dispatcher;
        private BluetoothPairingSync pairing;

        ///<summary>
        /// Asynchronous Bluetooth Pairing for Factor Enrollment
        /// Bouncing the Call to the GUI Thread which should
        /// drive this.
        ///</summary>
        public BluetoothPairingAsync(BluetoothPairingSync.AuthenticationHandler authenticationHandler)
        {
            // Construct this on the GUI thread. CurrentDispatcher returns the calling thread's
            // dispatcher and creates one if needed, so building this elsewhere routes callbacks to
            // a thread that may never process them.
            this.dispatcher = Dispatcher.CurrentDispatcher;
            this.authenticationHandler = authenticationHandler;
            pairing = new BluetoothPairingSync(
                BounceAuthenticationHandler);
        }

        private BluetoothPairingSync.AuthenticationHandler authenticationHandler;
        void BounceAuthenticationHandler(BluetoothPairingSync.PairingData data)
        {
            // BeginInvoke queues the handler and returns at once, so the pairing thread does not
            // wait for the UI; the user's answer comes back through
            // SendAuthenticationResponseAsync.
            dispatcher.BeginInvoke(authenticationHandler,
                data);
        }

        public Task<uint> PairAsync(BluetoothDevice device)
        {
            // Pair blocks, so it runs on the thread pool; the task's result is the uint that Pair
            // returns.
            return Task.Run(() => { return pairing.Pair(device); });
        }

        public Task SendAuthenticationResponseAsync(bool authenticate)
        {
            return Task.Run(() =>
            {
                pairing.SendAuthenticationResponse(authenticate);
            });
        }

        public void Abort()
        {
            // Runs directly on the caller's thread, not through a task.
            pairing.Abort();
        }

        public void Dispose()
        {
            pairing.Dispose();
        }
    }
}
