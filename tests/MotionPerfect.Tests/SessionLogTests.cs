using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Jalvador.MotionPerfect;
using Jalvador.SharedLibrary;
using Xunit;

namespace MotionPerfect.Tests
{
    /// <summary>
    /// The program's SessionLog in a folder of its own, saved as the report wizard saves it (SaveToFile).
    /// </summary>
    public class SessionLogTests
    {
        private const BindingFlags Member = BindingFlags.NonPublic | BindingFlags.Instance;

        [Fact]
        public void EntriesASaveCouldNotWriteStayPending()
        {
            OnSessionLog((log, file, copy) =>
            {
                string text = "held " + Guid.NewGuid();
                Logger.LogMessage(LogMessageType.Message, text);
                // another save holds the session file open
                using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None))
                    Assert.False(SaveToFile(log, copy));

                Assert.Contains(log.LogEntries, e => e.Message == text);
            });
        }

        [Fact]
        public void ASaveWaitsForTheBatchTheChainIsWriting()
        {
            OnSessionLog((log, file, copy) =>
            {
                var writing = new ManualResetEventSlim();
                // a batch that the chain is writing, as a logged message queues it
                typeof(SessionLog).GetMethod("AddNewTask", Member).Invoke(log, new object[] { (Action)(() =>
                {
                    using (new StreamWriter(file, true, Encoding.Unicode))
                    {
                        writing.Set();
                        Thread.Sleep(1000);
                    }
                }) });
                Assert.True(writing.Wait(10000));
                string text = "saved " + Guid.NewGuid();
                Logger.LogMessage(LogMessageType.Message, text);

                Assert.True(SaveToFile(log, copy));
                Assert.Contains(text, File.ReadAllText(copy, Encoding.Unicode));
            });
        }

        private static bool SaveToFile(SessionLog log, string fileName)
        {
            return (bool)typeof(SessionLog).GetMethod("SaveToFile", Member).Invoke(log, new object[] { fileName, LogMessageSystemInfo.None });
        }

        // runs the job once the log has made its session file
        private static void OnSessionLog(Action<SessionLog, string, string> job)
        {
            string folder = Path.Combine(Path.GetTempPath(), "SessionLogTests_" + Guid.NewGuid().ToString("N"));
            string copy = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var log = new SessionLog(folder);
            try
            {
                for (int i = 0; i < 100 && !SaveToFile(log, copy); i++)
                    Thread.Sleep(100);
                File.Delete(copy);
                string file = Assert.Single(Directory.GetFiles(folder, SessionLog.SESSION_LOG_PREFIX + "*.mplog"));
                job(log, file, copy);
            }
            finally
            {
                log.Dispose();
                File.Delete(copy);
                Directory.Delete(folder, true);
            }
        }
    }
}
