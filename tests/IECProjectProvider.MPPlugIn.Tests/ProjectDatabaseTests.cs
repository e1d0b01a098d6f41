using System;
using System.IO;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.SharedLibrary;
using Xunit;

namespace IECProjectProvider.MPPlugIn.Tests
{
    /// <summary>
    /// The IEC model keeps its project in the project database (DBSrv, a stand-in here): what is
    /// put in and saved is there again when the project is opened anew.
    /// </summary>
    public class ProjectDatabaseTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "i25db_" + Guid.NewGuid().ToString("N"));

        public ProjectDatabaseTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        private static string Name(IntPtr ptr)
        {
            using (DBSrv.LockStringValueBuffer())
                return PtrToString.PtrToStringUnicode(ptr);
        }

        // programs of every language, a typed global variable with its initial value, an
        // enumeration, a bit field, a property and a comment survive save, close and reopen
        [Fact]
        public void SavedProjectReopensWithWhatWasPutIn()
        {
            uint client = DBSrv.Connect(IntPtr.Zero, 0, 1, 0, "test");
            uint project = DBSrv.OpenProject(client, _folder);
            Assert.NotEqual(0u, project);

            string[] names = { "MainST", "MainLD", "MainFBD", "MainSFC", "MainIL", "MainFFLD" };
            DBConstants[] languages = { DBConstants.LD_ST, DBConstants.LD_LD, DBConstants.LD_FBD, DBConstants.LD_SFC, DBConstants.LD_IL, DBConstants.LD_FFLD };
            for (int i = 0; i < names.Length; i++)
                Assert.NotEqual(0u, DBSrv.CreateProgram(client, project, (uint)languages[i], 1, 0, names[i]));
            uint st = DBSrv.FindProgram(client, project, "MainST");
            DBSrv.SetProperty(client, project, st, 4100, "secret");
            DBSrv.SetComment(client, project, st, 2, "the main program");

            uint global = DBSrv.FindGroup(client, project, "(Global)");
            uint dint = DBSrv.FindType(client, project, "DINT");
            uint counter = DBSrv.CreateVar(client, project, global, 0, dint, 0, 0, 0, "Counter");
            DBSrv.SetVarInitValue(client, project, global, counter, "42");
            Assert.NotEqual(0u, DBSrv.CreateEnumType(client, project, "Colour", "RED,GREEN,BLUE"));
            Assert.NotEqual(0u, DBSrv.CreateBitFieldType(client, project, "Flags", "WORD;0=READY,1=BUSY"));

            Assert.Equal(0u, DBSrv.SaveProject(client, project));
            DBSrv.CloseProject(client, project);
            DBSrv.Disconnect(client);
            Assert.True(File.Exists(Path.Combine(_folder, "Project.dbsrv")));

            client = DBSrv.Connect(IntPtr.Zero, 0, 1, 0, "test");
            project = DBSrv.OpenProject(client, _folder);
            for (int i = 0; i < names.Length; i++)
            {
                uint id = DBSrv.FindProgram(client, project, names[i]);
                Assert.NotEqual(0u, id);
                uint language, folder, flags;
                Assert.Equal(names[i], Name(DBSrv.GetProgramDesc(client, project, id, out language, out folder, out flags)));
                Assert.Equal((uint)languages[i], language);
            }
            st = DBSrv.FindProgram(client, project, "MainST");
            Assert.Equal("secret", DBSrv.GetProperty(client, project, st, 4100));
            Assert.Equal("the main program", DBSrv.GetComment(client, project, st, 2, 256));

            global = DBSrv.FindGroup(client, project, "(Global)");
            counter = DBSrv.FindVarInGroup(client, project, global, "Counter");
            Assert.NotEqual(0u, counter);
            uint type = 0, dimension = 0, length = 0, varFlags = 0;
            Assert.Equal("Counter", Name(DBSrv.GetVarDesc(client, project, global, counter, ref type, ref dimension, ref length, ref varFlags)));
            Assert.Equal(DBSrv.FindType(client, project, "DINT"), type);
            uint size = 0;
            Assert.Equal("42", Name(DBSrv.GetVarInitValue(client, project, global, counter, ref size)));
            Assert.Equal("RED,GREEN,BLUE", Name(DBSrv.GetTypeValues(client, project, DBSrv.FindType(client, project, "Colour"))));
            Assert.Equal("WORD;0=READY,1=BUSY", Name(DBSrv.GetTypeValues(client, project, DBSrv.FindType(client, project, "Flags"))));
            DBSrv.CloseProject(client, project);
            DBSrv.Disconnect(client);
        }

        // a program whose code changed is recorded once, in the order of the changes, until the
        // list is taken with clear
        [Fact]
        public void ProgramChangesAreRecordedUntilCleared()
        {
            uint client = DBSrv.Connect(IntPtr.Zero, 0, 1, 0, "test");
            uint project = DBSrv.OpenProject(client, _folder);
            uint a = DBSrv.CreateProgram(client, project, (uint)DBConstants.LD_ST, 1, 0, "A");
            uint b = DBSrv.CreateProgram(client, project, (uint)DBConstants.LD_FBD, 1, 0, "B");
            DBSrv.RegisterProgramChanges(client, project, b);
            DBSrv.RegisterProgramChanges(client, project, a);
            DBSrv.RegisterProgramChanges(client, project, b);

            uint[] ids = new uint[4];
            Assert.Equal(2u, DBSrv.GetProgramChanges(client, project, ids, true));
            Assert.Equal(new[] { b, a }, new[] { ids[0], ids[1] });
            Assert.Equal(0u, DBSrv.GetProgramChanges(client, project, ids, false));
            DBSrv.CloseProject(client, project);
            DBSrv.Disconnect(client);
        }

        // what was not saved is gone when the last client closes the project and opens it again
        [Fact]
        public void UnsavedChangesAreLostOnClose()
        {
            uint client = DBSrv.Connect(IntPtr.Zero, 0, 1, 0, "test");
            uint project = DBSrv.OpenProject(client, _folder);
            DBSrv.CreateProgram(client, project, (uint)DBConstants.LD_ST, 1, 0, "Kept");
            DBSrv.SaveProject(client, project);
            DBSrv.CreateProgram(client, project, (uint)DBConstants.LD_ST, 1, 0, "Dropped");
            DBSrv.CloseProject(client, project);

            project = DBSrv.OpenProject(client, _folder);
            Assert.NotEqual(0u, DBSrv.FindProgram(client, project, "Kept"));
            Assert.Equal(0u, DBSrv.FindProgram(client, project, "Dropped"));
            DBSrv.CloseProject(client, project);
            DBSrv.Disconnect(client);
        }
    }
}
