using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Jalvador.CommunicationsLibrary;
using MC400SimulatorLib;
using Xunit;

namespace JalvadorCommunicationsLibrary.Tests
{
    /// <summary>
    /// The controller's directory, project keys and system software as 017's command classes and protocols handle them.
    /// </summary>
    public partial class ControllerLinkTests
    {
        private void Load(params string[] names)
        {
            Store(names, true);
        }

        // the program names DIR X lists, as the program reads its lines
        private static List<string> Dir(CommandQueue queue)
        {
            var context = Context();
            Assert.True(DIR.Execute(queue, DIR.Extended, out string dir, context), context.Error.ErrorString);
            var names = new List<string>();
            foreach (string line in dir.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Skip(1))
            {
                DIR.Extended.ParseLine(line.Split(','), out string name, out _, out _, out _, out _, out _, out _, out _);
                names.Add(name);
            }
            return names;
        }

        [Fact]
        public void RemovesRenamesAndCopiesItemsAsDirListsThem()
        {
            var queue = Connect(controller.CommandPort);
            Load("FIRST", "SECOND");
            var context = Context();

            Assert.True(NEW.Execute(queue, "FIRST", context), context.Error.ErrorString);
            Assert.True(RENAME.Execute(queue, "SECOND", "RENAMED", context), context.Error.ErrorString);
            Assert.True(COPY.Execute(queue, "RENAMED", "COPIED", context), context.Error.ErrorString);

            Assert.Equal(new[] { "RENAMED", "COPIED" }, Dir(queue));
        }

        [Fact]
        public void ReportsTheControllersErrorsForTheItemsItHasOrLacks()
        {
            var queue = Connect(controller.CommandPort);
            Load("ONE", "TWO");

            var context = Context();
            Assert.False(RENAME.Execute(queue, "MISSING", "OTHER", context));
            Assert.Equal((int)CommonErrorCodes.ProgramNotFound, context.Error.ErrorNumber);
            context = Context();
            Assert.False(NEW.Execute(queue, "MISSING", context));
            Assert.Equal((int)CommonErrorCodes.ProgramNotFound, context.Error.ErrorNumber);
            context = Context();
            Assert.False(COPY.Execute(queue, "ONE", "TWO", context));
            Assert.Equal((int)CommonErrorCodes.ProgramAlreadyExists, context.Error.ErrorNumber);

            Assert.Equal(new[] { "ONE", "TWO" }, Dir(queue));
        }

        // a DIR X line without the autorun flag: process 0 is a program's autorun process, -1 none
        [Fact]
        public void ADirLineWithoutTheAutorunFlagTakesItFromTheAutorunProcess()
        {
            DIR.Extended.ParseLine("MAIN,10,20,0,1,1".Split(','), out _, out _, out _, out int process, out _, out _, out bool isAutorun, out _);
            Assert.Equal(0, process);
            Assert.True(isAutorun);
            DIR.Extended.ParseLine("IDLE,10,20,-1,1,1".Split(','), out _, out _, out _, out _, out _, out _, out isAutorun, out _);
            Assert.False(isAutorun);
        }

        // LIST_GLOBAL's globals and constants, and no entry for the blank lines between them
        [Fact]
        public void ListsTheDeclaredGlobalsAndConstantsOnly()
        {
            var queue = Connect(controller.CommandPort);
            string source = Path.Combine(folder, "DECL.BAS");
            File.WriteAllText(source, "GLOBAL \"SPEED\", 1.5\r\nCONSTANT \"MAXC\", 10\r\n");
            var context = Context();
            Assert.True(port.ProgramFromPcToController(new[] { new ProgramProtocol.ProgramEntry(source, "DECL", ProgramType_t.basic) },
                PROJECT_ENCRYPTION.KeyType_t.NoKey, null, true, ProgramProtocol.ProgramTransferType_t.fast, context), context.Error.ErrorString);

            context = Context();
            Assert.True(GLOBAL_LIST.Execute(queue, out IEnumerable<GLOBAL_LIST.GlobalInfo> globals, context), context.Error.ErrorString);
            Assert.Equal(new[] { "SPEED 1.5 False", "MAXC 10 True" }, globals.Select(g => g.Name + " " + g.Value + " " + g.IsConstant));
        }

        [Fact]
        public void ReportsTheSecurityCodeAndRefusesAFeatureCode()
        {
            var queue = Connect(controller.CommandPort);
            var context = Context();

            // what the main program's Features window shows (Controller.ValidateFeatureCodes)
            Assert.True(FEATURE_ENABLE.ExecuteGetInfo(queue, out FEATURE_ENABLE.Info_t info, context), context.Error.ErrorString);
            Assert.Matches(@"^\d{13}[\d/]$", info.securityCode);
            Assert.Null(info.featureCodes);

            // the controller cannot check a feature code: it enables nothing
            Assert.False(FEATURE_ENABLE.ExecuteSetFeatureCode(queue, 3, "1234567890", context));
            Assert.NotEqual("", context.Error.ErrorString);
            context = Context();
            Assert.True(FEATURE_ENABLE.ExecuteGetInfo(queue, out info, context), context.Error.ErrorString);
            Assert.Null(info.featureCodes);
        }

        // A COFF file as SytemSoftware reads it (ARM11, an optional header, a text and a data section), with bytes
        // that the command line would take as controls or as UTF-8.
        private string SystemSoftwareFile()
        {
            var sections = new[]
            {
                new { Name = ".text", Address = 0x10000u, Flags = (ushort)0x20, Data = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray() },
                new { Name = ".data", Address = 0x20000u, Flags = (ushort)0x40, Data = new byte[] { 0x1B, 0x03, 0x0D, 0xFF, 0x80, 0x00, 0x14, 0x0A } },
            };
            string file = Path.Combine(folder, "SYSTEM.OUT");
            using (var w = new BinaryWriter(File.Create(file)))
            {
                w.Write((ushort)0x0A00); w.Write((ushort)sections.Length); w.Write(0u); w.Write(0u); w.Write(0u); w.Write((ushort)28); w.Write((ushort)0);
                w.Write((ushort)0x010B); w.Write((ushort)7);
                for (int i = 0; i < 6; i++)
                    w.Write(0u);
                uint raw = (uint)(20 + 28 + 40 * sections.Length);
                foreach (var s in sections)
                {
                    w.Write(s.Name.PadRight(8, '\0').ToCharArray());
                    w.Write(s.Address); w.Write(s.Address); w.Write((uint)s.Data.Length); w.Write(raw); w.Write(0u); w.Write(0u);
                    w.Write((ushort)0); w.Write((ushort)0); w.Write(s.Flags); w.Write((byte)0); w.Write((byte)0);
                    raw += (uint)s.Data.Length;
                }
                foreach (var s in sections)
                    w.Write(s.Data);
            }
            return file;
        }

        [Fact]
        public void LoadsSystemSoftwareStoresItAndRestarts()
        {
            var queue = Connect(controller.CommandPort);
            // the load waits six seconds for the controller to stop
            ICommunicationsContext context = new TimeoutCommunicationsContext(30000);

            // every word and byte the controller echoes must be the one sent
            Assert.True(port.SystemSoftwareFromPcToController(SystemSoftwareFile(), context), context.Error.ErrorString);

            // the boot loader now answers: STORE writes the software to flash, RUN_SYSTEM restarts the controller
            context = Context();
            Assert.True(STORE.Execute(queue, context), context.Error.ErrorString);
            Assert.True(queue.IsInBootMode);
            var runSystem = new CommandData("RUN_SYSTEM");
            Assert.True(queue.Execute(Channel_t.channel0, ref runSystem, context), context.Error.ErrorString);

            // the restart drops the connection once it has answered; then the controller runs its system software
            Thread.Sleep(500);
            var again = new CommunicationsPort();
            try
            {
                context = Context();
                Assert.True(SystemVariable.ExecuteGet(Connect(controller.CommandPort, again), "CONTROL", out string control, context), context.Error.ErrorString);
                Assert.Equal(SimulatedController.DefaultProduct.ToString(), control.Trim());
            }
            finally
            {
                again.Close(CommunicationsCapability_t.all);
            }
        }
    }
}
