// Stand-in helper for the XNA Begin/End calls (storage selector, containers, network sessions): the
// work is done at once in Begin, which invokes the callback; End hands back its result or its error.
using System;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    internal sealed class CompletedResult : IAsyncResult
    {
        private static readonly ManualResetEvent Done = new ManualResetEvent(true);
        private object result;
        private Exception error;

        private CompletedResult(object state)
        {
            AsyncState = state;
        }

        public object AsyncState { get; }
        public WaitHandle AsyncWaitHandle => Done;
        public bool CompletedSynchronously => true;
        public bool IsCompleted => true;

        internal static IAsyncResult Start(Func<object> work, AsyncCallback callback, object state)
        {
            CompletedResult completed = new CompletedResult(state);
            try
            {
                completed.result = work();
            }
            catch (Exception e)
            {
                completed.error = e;
            }
            callback?.Invoke(completed);
            return completed;
        }

        internal static T End<T>(IAsyncResult result)
        {
            CompletedResult completed = (CompletedResult)result;
            if (completed.error != null)
            {
                ExceptionDispatchInfo.Throw(completed.error);
            }
            return (T)completed.result;
        }
    }
}
