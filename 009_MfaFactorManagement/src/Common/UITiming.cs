/*
 * Decides how long the UI waits on a task, with both delays starting at construction. The first
 * wait ends when the task or initial_wait ends and reports whether the task finished; later waits
 * end only when both the task and timed_wait have ended. With 500 and 2000 ms and a 1200 ms task,
 * the first call returns false near 500 ms and the next returns true near 2000 ms.
 */
using System;
using System.Threading.Tasks;

namespace MfaFactorManagement.Common
{
    class UITiming
    {
        private Task _wait1;
        private Task _wait2;
        private bool ready_called = false;
        private Task _task;

        public UITiming(uint initial_wait, uint timed_wait, Task task)
        {
            _wait1 = Task.Delay((int)initial_wait);
            _wait2 = Task.Delay((int)timed_wait);
            _task = task;
        }

        public async Task<bool> wait()
        {
            if (!ready_called)
            {
                ready_called = true;
                return await Task.Run(async () =>
                {
                    await Task.WhenAny(_task, _wait1);
                    // Is the operation itself finished? This is the operation the UI is actually waiting for.
                    return _task.IsCompleted;
                });
            }
            else
            {
                return await Task.Run(async () =>
                {
                    await Task.WhenAll(_task, _wait2);
                    return true;
                });
            }
        }
    }
}
