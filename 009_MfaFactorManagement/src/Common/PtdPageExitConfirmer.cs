/*
 * Extends the close confirmation for pages that run a PtdUiAction. On Yes it runs the optional
 * abort callback. If the action is still executing, it aborts it, shows a spinner if the abort is
 * slow, and closes the window only when ExecutionFinished arrives. With no running action it
 * closes at once.
 */
using System;
using System.Windows;

using GALDEZO.MFA.Adapter;

namespace MfaFactorManagement.Common
{
    class PtdPageExitConfirmer : ExitConfirmer
    {
        private PtdUiAction action;
        private bool userRequestedClose;
        private ShowSpinnerIfSlow spinner;
        private System.Action _abortCallback = null;

        public PtdPageExitConfirmer(Controls.CancelDialog confirmDialog, System.Action abortCallback = null) :
            base(confirmDialog)
        {
            _abortCallback = abortCallback;
        }


        /// <summary>
        /// Declared with new rather than override, so it runs only through a PtdPageExitConfirmer
        /// reference; through ExitConfirmer or IDisposable, only the base Dispose runs.
        /// </summary>
        new public void Dispose()
        {
            if (spinner != null)
            {
                spinner.Dispose();
                spinner = null;
            }
            base.Dispose();
        }


        public PtdUiAction Action
        {
            get
            {
                return action;
            }
            set
            {
                if (action != null)
                {
                    action.ExecutionFinished -= Action_ExecutionFinished;
                }

                action = value;

                if (action != null)
                {
                    action.ExecutionFinished += Action_ExecutionFinished;
                }
            }
        }


        private void Action_ExecutionFinished()
        {
            if (spinner != null)
            {
                spinner.Stop();
            }

            // Set only by OnConfirmYes, so an action that finishes on its own does not close the
            // window.
            if (userRequestedClose)
            {
                mainWindow.Close();
            }
        }


        override protected void OnConfirmYes()
        {
            userRequestedClose = true;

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
            else
            {
                mainWindow.Close();
            }
        }

    }
}
