/*
 * Keeps Home navigation from cutting off a running PtdUiAction. When the action starts, the
 * navigator is suspended. When the user confirms Home, NavigationDesired fires, the optional abort
 * callback runs, and an executing action is aborted with a spinner shown if the abort is slow. The
 * navigator holds the page until ExecutionFinished stops the spinner and lifts the suspension,
 * which then performs the stored navigation.
 */
using System;
using System.Windows;

using GALDEZO.MFA.Adapter;

namespace MfaFactorManagement.Common
{
    class PtdPageHomeConfirmer : HomeConfirmer, IDisposable
    {
        private PtdUiAction action;
        private ShowSpinnerIfSlow spinner;
        private System.Action _abortCallback = null;

        public PtdPageHomeConfirmer(Navigator navigator, Controls.HomeButtonControl home,
                                       Controls.CancelDialog confirmDialog, System.Action abortCallback = null) :
            base(navigator, home, confirmDialog)
        {
            navigator.NavigationDesired += navigator_NavigationDesired;
            _abortCallback = abortCallback;
        }


        public void Dispose()
        {
            if (spinner != null)
            {
                spinner.Dispose();
                spinner = null;
            }
        }


        public PtdUiAction Action
        {
            get
            {
                return action;
            }
            // Moves both handlers from the old action to the new one, so a replaced action can no
            // longer suspend or release the navigator.
            set
            {
                if (action != null)
                {
                    action.ExecutionStarted -= Action_ExecutionStarted;
                    action.ExecutionFinished -= Action_ExecutionFinished;
                }

                action = value;

                if (action != null)
                {
                    action.ExecutionStarted += Action_ExecutionStarted;
                    action.ExecutionFinished += Action_ExecutionFinished;
                }
            }
        }


        private void Action_ExecutionStarted()
        {
            navigator.Suspended = true;
        }

        private void Action_ExecutionFinished()
        {
            if (spinner != null)
            {
                spinner.Stop();
            }

            // Clearing the suspension makes the Navigator go to any page requested while the
            // action ran.
            navigator.Suspended = false;
        }


        private void navigator_NavigationDesired()
        {
            if (_abortCallback != null)
            {
                _abortCallback.Invoke();
            }

            if ((action != null) && action.Executing)
            {
                action.Abort();

                spinner = new ShowSpinnerIfSlow();
                spinner.Start();
            }
        }
    }
}
