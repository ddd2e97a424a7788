/*
 * Runs each action on its own background thread, while one static lock ensures that actions never
 * execute at the same time. Waiting threads are not guaranteed to run in submission order, and
 * background threads do not keep the process alive.
 */
using System;
using System.Threading;

namespace BraneVio.Operations
{
    public class SequenceBackgroundWorker
    {
        private static object mutex = new object();

        public static void DoSequenceWork(Action execute)
        {
            //Creates a new thread to start the operation
            new Thread(new ParameterizedThreadStart((x) =>
            {
                lock (mutex)
                {
                    execute();
                }
            }))
            { IsBackground = true }.Start();
        }
    }
}
