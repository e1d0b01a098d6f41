using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Jalvador;
using Xunit;

namespace MotionPerfect.Tests
{
    public class PlugInsManagerTests
    {
        /// <summary>
        /// Writes &lt;folder&gt;\Acme\Acme.MPPlugIn.dll with the given file version.
        /// </summary>
        private static string WritePlugIn(string plugInsFolder, string fileVersion)
        {
            string folder = Path.Combine(plugInsFolder, "Acme");
            Directory.CreateDirectory(folder);
            var name = new AssemblyName("Acme.MPPlugIn") { Version = new Version(1, 0, 0, 0) };
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, folder);
            builder.SetCustomAttribute(new CustomAttributeBuilder(
                typeof(AssemblyFileVersionAttribute).GetConstructor(new[] { typeof(string) }), new object[] { fileVersion }));
            builder.DefineVersionInfoResource();
            builder.DefineDynamicModule("Acme.MPPlugIn.dll", "Acme.MPPlugIn.dll").DefineType("Acme.Marker").CreateType();
            builder.Save("Acme.MPPlugIn.dll");
            return Path.Combine(folder, "Acme.MPPlugIn.dll");
        }

        [Fact]
        public void TheScanLoadsTheNewestFileVersionOfAPlugIn()
        {
            Assembly program = typeof(Jalvador.MotionPerfect.Connection).Assembly;
            string systemFolder = Path.Combine(Path.GetDirectoryName(program.Location), "PlugIns");
            string userFolder = Path.Combine(AppFolders.s_AppDataAbsFolder, "PlugIns");
            try
            {
                // the user copy is older than the one beside the program
                WritePlugIn(userFolder, "1.0.0.0");
                string newer = WritePlugIn(systemFolder, "2.0.0.0");

                Activator.CreateInstance(program.GetType("Jalvador.MotionPerfect.PlugInsManager"), true);

                Assert.Contains(AppDomain.CurrentDomain.GetAssemblies(), a => !a.IsDynamic && a.GetName().Name == "Acme.MPPlugIn" &&
                    string.Equals(Path.GetFullPath(a.Location), Path.GetFullPath(newer), StringComparison.OrdinalIgnoreCase));
            }
            finally
            {
                Directory.Delete(Path.Combine(userFolder, "Acme"), true);
                Directory.Delete(Path.Combine(systemFolder, "Acme"), true);
            }
        }
    }
}
