using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SimulatorForm;
using Xunit;

namespace MC400Simulator.Tests
{
    public class application_registrationTests : application_registration
    {
        // With the simulator library missing beside the program, the version lookup shows the
        // error and gives no version, instead of failing on the missing result.
        [Fact]
        public void VersionWithoutTheLibraryIsNull()
        {
            string dir = Path.GetDirectoryName(typeof(application_registration).Assembly.Location);
            string lib = Path.Combine(dir, "MC400SimulatorLib.dll");
            string aside = lib + ".aside";
            File.Move(lib, aside);
            bool done = false;
            // The error is shown in a message box: close it as soon as it is open.
            var closer = new Thread(() =>
            {
                while (!Volatile.Read(ref done))
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                        f.BeginInvoke(new MethodInvoker(f.Close));
                    Thread.Sleep(100);
                }
            });
            closer.IsBackground = true;
            closer.Start();
            try
            {
                Assert.Null(version());
            }
            finally
            {
                Volatile.Write(ref done, true);
                File.Move(aside, lib);
            }
        }
    }
}
