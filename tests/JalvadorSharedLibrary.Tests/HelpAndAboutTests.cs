using System;
using System.IO;
using Jalvador.SharedLibrary;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    public class HelpAndAboutTests
    {
        [Fact]
        public void AKeywordIsLookedUpInTheExistingFilesRegisteredForItsExtension()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string present = Path.Combine(dir, "Blocks.chm");
                File.WriteAllText(present, "help");
                var registry = HelpRegistry.Instance;
                registry.RegisterHelpFile("TestMissing", 1, Path.Combine(dir, "Missing.chm"), "kwl");
                registry.RegisterHelpFile("TestBlocks", 2, present, "kwl");

                Assert.True(registry.IsURLExist("MOVE.kwl"));
                Assert.False(registry.IsURLExist("MOVE.tpl"));

                registry.UnregisterHelpFile("TestBlocks");
                Assert.False(registry.IsURLExist("MOVE.kwl"));
                registry.UnregisterHelpFile("TestMissing");
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void TheAboutBoxGetsTheBuildTimeOfAModuleFromItsFileAndNoneFromOtherFiles()
        {
            var info = new AssemblyInfo(typeof(HelpAndAboutTests).Assembly, true);
            Assert.Equal("JalvadorSharedLibrary.Tests", info.ModuleName);
            Assert.True(info.IsDependency);
            Assert.NotNull(info.BuiltOn);

            string text = Path.GetTempFileName();
            try
            {
                File.WriteAllText(text, "not a program");
                Assert.Null(AssemblyInfo.RetrieveLinkerTimestamp(text));
            }
            finally
            {
                File.Delete(text);
            }
        }
    }
}
