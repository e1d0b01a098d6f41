using System;
using System.Threading;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    public class CommunicationsContextExtensionsTests
    {
        [Fact]
        public void AnExpiredContextEndsAsATimeoutAndAForcedOneAsACancel()
        {
            var running = new TimeoutCommunicationsContext(60000);
            running.CheckForCancelAndThrow();          // not cancelled: nothing happens

            var expired = new TimeoutCommunicationsContext(0);
            Thread.Sleep(30);
            Assert.Throws<TimeoutException>(() => expired.CheckForCancelAndThrow());

            var forced = new SimpleCommunicationsContext { Cancel = true };
            Assert.Throws<CancelableOperationException>(() => forced.CheckForCancelAndThrow());

            // a user cancel of a context that also has a deadline still counts as a cancel
            var forcedBeforeDeadline = new TimeoutCommunicationsContext(60000) { Cancel = true };
            Assert.Throws<CancelableOperationException>(() => forcedBeforeDeadline.CheckForCancelAndThrow());
        }
    }
}
