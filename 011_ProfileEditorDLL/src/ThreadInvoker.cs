using System;
using System.Threading;
using ProfileEditorDLL.ViewModels;
using ProfileEditorDLL.Properties;

namespace ProfileEditorDLL
{
    /// <summary>
    /// This class helper fonction to call code in thread with timout  
    /// </summary>
    internal class ThreadInvoker
    {
        /// <summary>
        /// Holds the exception caught on the worker thread so the calling thread can rethrow it.
        /// </summary>
        private Exception _Exception;
        private event ExceptionEventHandler _ExceptionOccured;
        private delegate void ExceptionEventHandler(Exception ex);
        protected virtual void OnExceptionOccured(Exception ex)
        {
            if (_ExceptionOccured != null)
                _ExceptionOccured(ex);
        }
        /// <summary>
        /// Test if the action is executed in timeout otherwise we break thread. Throw exeption if the action failed in one thread
        /// </summary>
        /// <param name="action"> //Code to execute</param>
        internal void RunWithTimeout (ThreadStart action, int timeOut)
        {
            // Initialize exception
            _Exception = null;
            // The handler copies the worker's exception into _Exception, which is read after the
            // wait.
            _ExceptionOccured += ThreadInvoker__ExceptionOccured;

            // Exceptions are caught inside the thread because an unhandled one on a worker thread
            // ends the process instead of reaching the caller.
            var actionThread = new Thread(()=>{
                                              try
                                              {
                                                  action();
                                              }catch( Exception e)
                                              {
                                                  OnExceptionOccured(e);
                                              }
                                          });
            // Background so a still-running worker does not keep the application alive on exit.
            actionThread.IsBackground = true;
            actionThread.Start(); // AT this point the Code is executed in thread
            //wait for thim out
            if (!actionThread.Join(timeOut * 1000 )) // Wait timeout
                {
                // Stops the worker before the timeout is reported to the caller.
                actionThread.Abort();
                throw new TimeoutException(Resources.PluginTimeout);
                }
            //Throw exeption if any
            if(_Exception != null)
                throw _Exception;
        }

        private void ThreadInvoker__ExceptionOccured(Exception ex)
        {
            _Exception = ex;
        }
        /// <summary>
        /// Execite Action in Thread In background and display popup with modal info with modalText.
        /// </summary>
        internal void RunInBGThread(string modalText,ThreadStart action)
        {// Initialize exception
            _Exception = null;
            _ExceptionOccured += ThreadInvoker__ExceptionOccured;
            // Execute action
            var actionThread = new Thread(() =>
            {
                try
                {
                    action();
                    // Closes the busy message on success.
                    ViewModelEventAggregator.ShowModal(false, "");
                }
                catch (Exception e)
                {
                    // Also closed on failure so the busy message never stays open.
                    ViewModelEventAggregator.ShowModal(false, "");
                    OnExceptionOccured(e);
                }
            });
            actionThread.IsBackground = true;
            // Shown before Start so the worker cannot close it before it appears.
            ViewModelEventAggregator.ShowModal(true, modalText);
            actionThread.Start();

            //Throw exeption if any
            if (_Exception != null)
                throw _Exception;
        }
    }
}
