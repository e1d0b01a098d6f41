using System.IO;
using System.Text;
using Jalvador.HMI.Support;
using Xunit;

namespace HMIClient.Tests
{
    /// <summary>
    /// The client's log (TelteRix): what its verbosity lets through.
    /// </summary>
    public class LogTests
    {
        [Fact]
        public void VerbosityWritesErrorsAndKeepsStepsUntilFull()
        {
            var saved = TelteRix.Level;
            var savedMode = TelteRix.Mode;
            var stream = new MemoryStream();
            TelteRix.Mode = TelteRix.LoggingMode.None;
            TelteRix.OutStream = stream;
            try
            {
                TelteRix.Level = TelteRix.Verbosity.ERROR;
                Assert.False(TelteRix.IsLogging(TelteRix.Verbosity.FULL));
                TelteRix.WriteLine(TelteRix.Verbosity.FULL, "step one");
                TelteRix.WriteLine(TelteRix.Verbosity.ERROR, "failed to remove");
                TelteRix.Level = TelteRix.Verbosity.FULL;
                TelteRix.WriteLine(TelteRix.Verbosity.FULL, "step two");
            }
            finally
            {
                TelteRix.OutStream = null;
                TelteRix.Level = saved;
                TelteRix.Mode = savedMode;
            }
            Assert.Equal("failed to remove\r\nstep two\r\n", Encoding.UTF8.GetString(stream.ToArray()));
        }
    }
}
