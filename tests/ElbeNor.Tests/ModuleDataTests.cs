using System;
using System.IO;
using System.Linq;
using Jalvador.DrivesLib.Models;
using Jalvador.SharedLibrary.XSD;
using Xunit;

namespace ElbeNor.Tests
{
    /// <summary>
    /// The module data the drive loader gives a module of a drive description: each kind of entry where the drive's
    /// components look for it (parameters, monitors, alarms, info ...), of that module only.
    /// </summary>
    public class ModuleDataTests
    {
        private static deviceParameter_t Entry(deviceParameterType_t type, uint number, string module = null)
        {
            return new deviceParameter_t { type = type, number = number, module = module };
        }

        [Fact]
        public void LoadModuleData_SortsEachKindOfEntryIntoItsOwnList()
        {
            var description = new driveData_t
            {
                Module = new module_t { id = string.Empty, modules = new[] { new module_t { id = "Axis" } } },
                parameters = new[]
                {
                    Entry(deviceParameterType_t.Parameter, 306), Entry(deviceParameterType_t.Parameter, 106),
                    Entry(deviceParameterType_t.Monitor, 1001), Entry(deviceParameterType_t.Monitor, 1000),
                    Entry(deviceParameterType_t.alarm, 0), Entry(deviceParameterType_t.Info, 4),
                    Entry(deviceParameterType_t.function, 1), Entry(deviceParameterType_t.scope, 2),
                    Entry(deviceParameterType_t.pdo, 3), Entry(deviceParameterType_t.group, 5),
                    Entry(deviceParameterType_t.Info, 16, "Axis"),
                },
            };
            // no folder: the loader holds no descriptions of its own
            var loader = new DriveLoader(Path.Combine(Path.GetTempPath(), "no-drives-" + Guid.NewGuid().ToString("N")));

            var drive = loader.LoadModuleData(description, string.Empty);

            // the thermocouple slice's state component, for one, reads its status and control words from the monitors
            Assert.Equal(new uint[] { 106, 306 }, drive.ParameterDescriptors.Select(d => d.number));
            Assert.Equal(new uint[] { 1000, 1001 }, drive.MonitorDescritors.Select(d => d.number));
            Assert.Equal(deviceParameterType_t.alarm, Assert.Single(drive.AlarmDescriptors).type);
            Assert.Equal(4u, Assert.Single(drive.InfoDescriptors).number);
            Assert.Equal(deviceParameterType_t.function, Assert.Single(drive.FunctionDescriptors).type);
            Assert.Equal(deviceParameterType_t.scope, Assert.Single(drive.ScopeDescriptors).type);
            Assert.Equal(deviceParameterType_t.pdo, Assert.Single(drive.PdoDescriptors).type);
            Assert.Equal(deviceParameterType_t.group, Assert.Single(drive.GroupDescriptors).type);
            // the axis module gets its own entries only
            Assert.Equal(16u, Assert.Single(loader.LoadModuleData(description, "axis").InfoDescriptors).number);
        }
    }
}
