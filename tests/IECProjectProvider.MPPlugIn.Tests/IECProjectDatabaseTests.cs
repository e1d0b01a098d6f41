using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using MC400SimulatorLib;
using Xunit;

namespace IECProjectProvider.MPPlugIn.Tests
{
    /// <summary>
    /// The IEC project's database, build, cross references and runtime monitor as 030's models call
    /// them (IECContainer, IECObjectPOU, IECObjectGroup, IECObjectVariable and OnlineManager name
    /// WPF types and do not load under Mono, so their calls are made here in their order).
    /// </summary>
    public class IECProjectDatabaseTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "iec-tests-" + Guid.NewGuid().ToString("N"));
        private readonly uint _client = DBSrv.Connect(IntPtr.Zero, 0, 0, 0, "tests");
        private uint _project;

        public IECProjectDatabaseTests()
        {
            Directory.CreateDirectory(_folder);
            _project = DBSrv.OpenProject(_client, _folder);
        }

        public void Dispose()
        {
            DBSrv.Disconnect(_client);
            Directory.Delete(_folder, true);
        }

        private uint CreateProgram(string name)
        {
            return DBSrv.CreateProgram(_client, _project, (uint)DBConstants.LD_ST, 1, 0, name);
        }

        private uint CreateVar(uint groupID, string type, string name)
        {
            return DBSrv.CreateVar(_client, _project, groupID, 0, DBSrv.FindType(_client, _project, type), 0, 0, 0, name);
        }

        // the project's item file zips the project folder with no save of the database on the way
        // (SaveContentTo / ProjectIO.PackContent): what the folder holds when the project is closed
        // is what a reopened project reads
        [Fact]
        public void ReopenedProjectKeepsItsProgramAndTypedVariable()
        {
            CreateProgram("Main");
            CreateVar(DBSrv.FindGroup(_client, _project, "Main"), "INT", "Count");
            DBSrv.CloseProject(_client, _project);

            _project = DBSrv.OpenProject(_client, _folder);
            Assert.NotEqual(0u, DBSrv.FindProgram(_client, _project, "Main"));
            uint group = DBSrv.FindGroup(_client, _project, "Main");
            uint variable = DBSrv.FindVarInGroup(_client, _project, group, "Count");
            uint typeID = 0, dimension = 0, stringLength = 0, flags = 0, typeFlags;
            using (DBSrv.LockStringValueBuffer())
            {
                Assert.Equal("Count", Marshal.PtrToStringUni(DBSrv.GetVarDesc(_client, _project, group, variable, ref typeID, ref dimension, ref stringLength, ref flags)));
                Assert.Equal("INT", Marshal.PtrToStringUni(DBSrv.GetTypeDesc(_client, _project, typeID, out typeFlags)));
            }
        }

        // a new program that was never edited has its source file, so the task builds
        [Fact]
        public void NewProgramBuildsBeforeItIsEdited()
        {
            CreateProgram("Main");

            string log = string.Empty;
            var cmpLog = new CmpLog();
            cmpLog.LineLogged += line => log += line + "\n";
            Assert.True(Cmp.BuildDefault(_folder, cmpLog), log);
        }

        // IECObjectVariable renames a local variable in the files of its own group only
        // (IECContainer.ReplaceInFiles with the group's ID), a global one in every file (ID 0)
        [Fact]
        public void LocalVariableRenamedInOneProgramLeavesAnotherAlone()
        {
            CreateProgram("First");
            CreateProgram("Second");
            uint first = DBSrv.FindGroup(_client, _project, "First");
            uint count = CreateVar(first, "INT", "Count");
            CreateVar(DBSrv.FindGroup(_client, _project, "Second"), "INT", "Count");
            File.WriteAllText(Path.Combine(_folder, "First.ST"), "Count := Count + 1;");
            File.WriteAllText(Path.Combine(_folder, "Second.ST"), "Count := Count + 1;");

            Assert.Equal(0u, DBSrv.RenameVar(_client, _project, first, count, "Total"));
            XRef.XRef_AutoReplaceInFiles(IntPtr.Zero, _folder, "Count", "Total", IntPtr.Zero, IntPtr.Zero, 8u, first);

            Assert.Equal("Total := Total + 1;", File.ReadAllText(Path.Combine(_folder, "First.ST")));
            Assert.Equal("Count := Count + 1;", File.ReadAllText(Path.Combine(_folder, "Second.ST")));

            XRef.XRef_AutoReplaceInFiles(IntPtr.Zero, _folder, "Count", "Total", IntPtr.Zero, IntPtr.Zero, 8u, 0u);
            Assert.Equal("Total := Total + 1;", File.ReadAllText(Path.Combine(_folder, "Second.ST")));
        }

        // the watch reads a declared variable of the running application through the IEC port
        // (OnlineManager: MW.Connect to the controller, MW.GetVariableValue): its initial value
        // until it is forced, the forced value after, also once the monitor connects again
        [Fact]
        public void DeclaredVariableReadsItsInitialValueUntilForced()
        {
            uint speed = CreateVar(DBSrv.FindGroup(_client, _project, "(Global)"), "INT", "Speed");
            DBSrv.SetVarInitValue(_client, _project, DBSrv.FindGroup(_client, _project, "(Global)"), speed, "42");
            CreateProgram("Main");
            CreateVar(DBSrv.FindGroup(_client, _project, "Main"), "BOOL", "Done");
            Assert.True(Cmp.BuildDefault(_folder, null));

            using (var controller = new SimulatedController(IPAddress.Loopback, 0) { IecPort = 0 })
            {
                controller.Start();
                uint monitor = MW.Connect("127.0.0.1", (uint)controller.IecPort, _folder);
                try
                {
                    Assert.Equal("42", MW.GetVariableValue(monitor, "Speed"));
                    Assert.Equal("FALSE", MW.GetVariableValue(monitor, "Main/Done"));
                    Assert.Null(MW.GetVariableValue(monitor, "Undeclared"));

                    Assert.Equal(0u, MW.SetVariableValue(monitor, "Speed", "7"));
                    MW.Disconnect(monitor);
                    monitor = MW.Connect("127.0.0.1", (uint)controller.IecPort, _folder);
                    Assert.Equal("7", MW.GetVariableValue(monitor, "Speed"));
                }
                finally
                {
                    MW.Disconnect(monitor);
                }
            }
        }
    }
}
