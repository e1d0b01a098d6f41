using System;
using System.Threading;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    public class CancelableOperationTests
    {
        [Fact]
        public void AThreadedOperationHasLeftTheOperationsWhenTheCallerGetsControlBack()
        {
            // without WPF the test thread is taken as the UI thread, so the work goes to the thread pool
            int removed = 0;
            Action<bool> onChanged = isAdded =>
            {
                if (isAdded) return;
                Thread.Sleep(300); // a slow subscriber, as the progress display may be
                Interlocked.Increment(ref removed);
            };
            CancelableOperation.OperationsCollectionChanged += onChanged;
            try
            {
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc => { }, new SimpleCommunicationsContext());
                Assert.NotEqual(0, Volatile.Read(ref removed));
            }
            finally
            {
                CancelableOperation.OperationsCollectionChanged -= onChanged;
            }
        }
    }
}
