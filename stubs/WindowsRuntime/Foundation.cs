// Stand-in for the Windows Runtime's Windows.Foundation, with only the members the Bluetooth pairing
// plug-in (006) uses. An IAsyncOperation is awaited through its own GetAwaiter here.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IAsyncOperation<TResult>
    {
        TaskAwaiter<TResult> GetAwaiter();
    }

    internal class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        readonly Task<TResult> task;

        internal AsyncOperation(Func<Task<TResult>> work)
        {
            task = Task.Run(work);
        }

        public TaskAwaiter<TResult> GetAwaiter()
        {
            return task.GetAwaiter();
        }
    }

    /// <summary>
    /// Lets an event handler finish its answer later: the event's source waits for Complete.
    /// </summary>
    public sealed class Deferral
    {
        readonly TaskCompletionSource<bool> completed = new TaskCompletionSource<bool>();

        internal Task Completed
        {
            get { return completed.Task; }
        }

        public void Complete()
        {
            completed.TrySetResult(true);
        }
    }
}
