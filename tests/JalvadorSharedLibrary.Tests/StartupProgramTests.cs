using System.Collections.Generic;
using System.Linq;
using Jalvador.SharedLibrary.StartupProgram;
using Jalvador.SharedLibrary.StartupProgram.Generators;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    public class StartupProgramTests
    {
        [Fact]
        public void TheStartupProgramsSectionsAreGeneratedAndReadBack()
        {
            var lines = new List<string>();
            VRDump.DumpVariable(lines.Add, 10, 1.5);
            VRDump.DumpVariable(lines.Add, 11, -2);
            TABLEDump.DumpTableValues(lines.Add, 100, new[] { 0.0, 1.25, 2.5, 3.75, 5.0 }, 0, 5, 80, 3);
            // the axes section as DumpAxis writes it (its grouping reads AxisParametersLayout through WPF-bound code)
            lines.AddRange(new[] { "BASE(0)", "UNITS=1000", "SPEED=100", "BASE(2)", "UNITS=1", "ACCEL=50", "" });
            var serial = new SerialSettingsDump(new[] { "SETCOM(9600,8,1,0,1,0)" });
            serial.DumpCalls(lines.Add);

            var vrValues = new List<double>();
            var vr = new VRDump(lines, vrValues);
            Assert.Equal(new[] { 1.5, -2 }, vrValues);
            Assert.Equal(10, vr.Single().Start);
            Assert.Equal(2, vr.Single().Count);

            var tableValues = new List<double>();
            var table = new TABLEDump(lines, tableValues);
            Assert.Equal(new[] { 0.0, 1.25, 2.5, 3.75, 5.0 }, tableValues);
            Assert.Equal(100, table.First().Start);
            Assert.Equal(5, table.Sum(r => r.Count));

            var axes = new AxesDump(lines);
            Assert.Equal(new[] { 0, 2 }, axes.Axes);
            Assert.Equal(new[] { "ACCEL", "SPEED", "UNITS" }, axes.Parameters.OrderBy(p => p));
            Assert.Contains("SERVO", new AxesDump(null).Parameters);

            var serialRead = new SerialSettingsDump(lines);
            Assert.Equal(serial.Calls.Single(), serialRead.Calls.Single());
            Assert.True(serialRead.HasContentForPort(1));
        }
    }
}
