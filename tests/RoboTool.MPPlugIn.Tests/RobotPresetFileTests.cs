using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jalvador.PlugIns.RoboTool;
using Xunit;
using static Jalvador.CommunicationsLibrary.robo_data;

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

        // the presets that ship in the plug-in's Predefined folder, where the New Robot window lists
        // them from (RoboPreset itself and the robot classes hold WPF types Mono cannot load): every
        // one reads with a name, a model and a kinematic group, one model per kinematic type the
        // robot tool has data for
        [Fact]
        public void ShippedPresetsNameOneModelPerKinematicType()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RoboPreset.DefaultDBFolderName);
            var types = new List<RobotType>();
            var models = new HashSet<string>();
            foreach (string file in Directory.GetFiles(folder, RoboPreset.FileExt))
            {
                var preset = DSNDfile.FromFile(file);
                Assert.False(string.IsNullOrEmpty(preset.GetValue("Name")), file);
                Assert.True(models.Add(preset.GetValue("Model.Ref")), file);
                Assert.True(preset.GetValueI("KINEMATIC_GROUP", out int kg), file);
                types.Add((RobotType)kg);
            }
            Assert.Equal(new[] { RobotTypes.Default6Axis, RobotTypes.Scara4, RobotTypes.Palletizer }, types.OrderBy(t => t).ToArray());
        }
    }
}
