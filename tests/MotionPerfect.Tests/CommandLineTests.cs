using System;
using System.Diagnostics;
using System.Reflection;
using Xunit;

namespace MotionPerfect.Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void TheStartFlagsAreReadFromTheCommandLine()
        {
            Type appMain = typeof(Jalvador.MotionPerfect.Connection).Assembly.GetType("Jalvador.MotionPerfect.AppMain", true);
            FieldInfo parameters = appMain.GetField("_commandLineParameters", BindingFlags.NonPublic | BindingFlags.Static);
            Func<string, object> read = name => appMain.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            object saved = parameters.GetValue(null);
            try
            {
                // "scriptlog" comes first and must not answer for "script"; "/" and "-" both start a flag
                parameters.SetValue(null, new[] { "MotionPerfect.exe", "-scriptlog=run.log", "-script = start.txt", "/NOSPLASH",
                    "-sprofile=lab", "-parent=" + Process.GetCurrentProcess().Id });

                Assert.False((bool)read("IsSplashScreenEnabled"));
                Assert.False((bool)read("IsProjectEncryptorMode"));
                Assert.False((bool)read("IsUninstallMode"));
                Assert.False((bool)read("IsCleanMode"));
                Assert.Equal("start.txt", read("ScriptFileName"));
                Assert.Equal("run.log", read("ScriptLogFileName"));
                Assert.Equal("lab", read("StartupProfile"));
                Assert.Equal(Process.GetCurrentProcess().Id, ((Process)read("IsStartedByParent")).Id);

                parameters.SetValue(null, new[] { "MotionPerfect.exe", "-pe", "-clean", "-uninstall" });
                Assert.True((bool)read("IsSplashScreenEnabled"));
                Assert.True((bool)read("IsProjectEncryptorMode"));
                Assert.True((bool)read("IsUninstallMode"));
                Assert.True((bool)read("IsCleanMode"));
                Assert.Null(read("ScriptFileName"));
                Assert.Null(read("IsStartedByParent"));
            }
            finally
            {
                parameters.SetValue(null, saved);
            }
        }
    }
}
