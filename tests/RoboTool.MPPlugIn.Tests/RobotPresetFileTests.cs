using System;
using System.IO;
using Jalvador.PlugIns.RoboTool;
using Xunit;

namespace RoboTool.MPPlugIn.Tests
{
    public class RobotPresetFileTests
    {
        // a robot preset (.ini-like "key = value" lines, ';' comments, dotted keys) is read as
        // RoboPreset.FromFile does; its "BasedOn" file is then merged keeping the preset's own values
        [Fact]
        public void PresetIsReadAndItsBaseFillsOnlyMissingKeys()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string preset = Path.Combine(dir, "scara.ini");
                string basis = Path.Combine(dir, "base.ini");
                File.WriteAllLines(preset, new[]
                {
                    "; SCARA preset",
                    "Name = My SCARA",
                    "  Model.Ref = {DCCA8775-FE64-43E7-8ABB-6D2AB65D06F4}",
                    "",
                    "KINEMATIC_GROUP = 40",
                    "Axis1.Params = UNITS=1000",
                    "BasedOn = base.ini",
                });
                File.WriteAllLines(basis, new[]
                {
                    "NAME = Base robot",
                    "Category = SCARA",
                });

                var file = DSNDfile.FromFile(preset);
                file.Load(basis, DSNDfile.DataMergeMode.KeepExisting);

                Assert.Equal("My SCARA", file.GetValue("name"));
                Assert.Equal("{DCCA8775-FE64-43E7-8ABB-6D2AB65D06F4}", file.GetValue("MODEL.REF"));
                Assert.True(file.GetValueI("KINEMATIC_GROUP", out int kg));
                Assert.Equal(40, kg);
                Assert.Equal("UNITS=1000", file.GetValue("Axis1.Params"));
                Assert.Equal("SCARA", file.GetValue("Category"));
                Assert.Null(file.GetValue("Model"));
                Assert.False(file.GetValueI("Name", out int notNumber, -1));
                Assert.Equal(-1, notNumber);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
