using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.LadderEditorCore;
using Jalvador.LadderEditorCore.Models;
using Xunit;

namespace JalvadorLadderEditorCore.Tests
{
    public class ProgramLoaderTests
    {
        // 030 IECObjectPOU_FFLD's text of a new ladder program
        const string NewProgramText = "#info=FFL\r\nNetwork:N=1,Z=1,I=0,S=1,C=-1,D=0,T=\r\nLab:\r\nPragma:\r\nEnd_Network";

        // as FFLDEditor.Text's setter loads a program's text
        static Program Load(string text)
        {
            var program = new Program();
            ProgramLoader.Load(program, text, null);
            return program;
        }

        [Fact]
        public void NewProgramTextLoadsOneEmptyNetworkAndWritesBackTheSame()
        {
            Program program = Load(NewProgramText);

            Network network = program.Networks.Single();
            Assert.Empty(network.Cells);
            Assert.False(program.IsModified);
            Assert.Equal(NewProgramText, ProgramSerializator.Serialize(program).Replace(Environment.NewLine, "\r\n"));
        }

        [Fact]
        public void NativeEmptyTextLoadsAsAProgramWithoutNetworks()
        {
            // 030 K5EditFFLD.EmptyText, stored for an empty ladder program
            Program program = Load("# info=FFL\r\n# endinfo");

            Assert.Empty(program.Networks);
            Assert.False(program.IsModified);
        }

        [Fact]
        public void EachToolboxItemLoadsAsNetworkViewDropsIt()
        {
            // 030 JalvadorLadderEditor.CreateControlToolBoxCategory's texts
            string[] toolbox =
            {
                "#info=FFL\r\nCell:XIC,X = 0,Y = 0,H = 0,V = 0,S = 1,C = 0,T =\r\nCell:SEL,X = 0,Y = 0,H = 0,V = 0,N = 1,S = 1,C = 0,T = 1\r\n#endinfo",
                "#info=FFL\r\nCell:OTE,X = 0,Y = 0,H = 0,V = 0,S = 1,C = 0,T =\r\nCell:SEL,X = 0,Y = 0,H = 0,V = 0,N = 1,S = 1,C = 0,T = 1\r\n#endinfo",
                "#info=FFL\r\nCell:JMP,X = 0,Y = 0,H = 0,V = 0,S = 1,C = 0,T =\r\nCell:SEL,X = 0,Y = 0,H = 0,V = 0,N = 1,S = 1,C = 0,T = 1\r\n#endinfo",
                "#info=FFL\r\nCell:RET,X = 0,Y = 0,H = 0,V = 0,S = 1,C = 0,T = RETURN\r\nCell: SEL,X = 0,Y = 0,H = 0,V = 0,N = 1,S = 1,C = 0,T = 1\r\n#endinfo",
                "#info=FFL\r\nNetwork:N = 1,Z = 11,I = 4,S = 1,C = 0,D = 0,T =\r\nLab:\r\nPragma:\r\nCell: SEL,X = 0,Y = 0,H = 0,V = 0,N = 1,S = 1,C = 0,T = 255\r\n#endinfo",
            };
            Network network = Load(NewProgramText).Networks.Single();

            var dropped = toolbox.Select(text => ProgramLoader.LoadModelForDrag(
                new Queue<string>(text.Trim().Trim('\0').Split(new[] { Environment.NewLine }, StringSplitOptions.None)), network, null).ToList()).ToList();

            Assert.Equal(ContactType.XIC, Assert.IsType<Contact>(dropped[0].Single()).ContactType);
            Assert.Equal(CoilType.OTE, Assert.IsType<Coil>(dropped[1].Single()).CoilType);
            Assert.False(Assert.IsType<Jump>(dropped[2].Single()).IsReturn);
            Jump ret = Assert.IsType<Jump>(dropped[3].Single());
            Assert.True(ret.IsReturn);
            Assert.Equal("RETURN", ret.Text);
            Assert.Empty(dropped[4]);
            Assert.Equal(new[] { 1, 1 }, new[] { ret.Width, ret.Height });
        }

        [Fact]
        public void ContactInsertedThroughTheAddMenuSavesAndReadsBack()
        {
            Program program = Load(NewProgramText);
            Network network = program.Networks.Single();
            // CmdInsertCells -> ProgramView.InsertCell -> Program.CreateCell(AddElementMask.Contact): an XIC
            // contact, placed at the start rail
            new Contact(network, ContactType.XIC) { Text = "start", Row = 0, Column = 0 };

            string text = ProgramSerializator.Serialize(program);
            Program loaded = Load(text);

            Contact contact = Assert.IsType<Contact>(loaded.Networks.Single().Cells.Single());
            Assert.Equal(ContactType.XIC, contact.ContactType);
            Assert.Equal("start", contact.Text);
            Assert.Equal(text, ProgramSerializator.Serialize(loaded));
        }

        [Fact]
        public void NetworkSnapshotSplitOnWhiteSpaceRestoresTheNetwork()
        {
            // start/stop rung: a start contact with a hold contact in parallel below it, a stop contact,
            // a set coil; texts with white space
            Network network = Load(NewProgramText).Networks.Single();
            network.Label = "Network 0";
            network.Comment = "motor on/off";
            new Contact(network, ContactType.XIC) { Text = "start", Row = 0, Column = 0 };
            new Branch(network, null) { Row = 0, Column = 1, Height = 2 };
            new Contact(network, ContactType.XIC) { Text = "motor", Row = 1, Column = 0 };
            new Contact(network, ContactType.XIO) { Text = "stop", Row = 0, Column = 2 };
            new Coil(network, CoilType.OTS) { Text = "motor", Row = 0, Column = 3 };
            new Comment(network) { Text = "starts the" + Environment.NewLine + "motor", Row = 2, Column = 0, Width = 3 };
            string snapshot = ProgramSerializator.Serialize(network, true);

            // as Command's NetworkSnapshot.Restore does
            network.Clear();
            Assert.True(ProgramLoader.ReadNetworkFromString(new Queue<string>(snapshot.Split()), ref network, network.Owner, null));
            network.SortAndOptimizeLines();

            Assert.Equal("Network 0", network.Label);
            Assert.Equal("motor on/off", network.Comment);
            Assert.Equal(new[] { "start", "", "motor", "stop", "motor", "starts the" + Environment.NewLine + "motor" }, network.Cells.Select(c => c.Text));
            Assert.Equal(2, network.Cells.OfType<Branch>().Single().Height);
            Assert.Equal(snapshot, ProgramSerializator.Serialize(network, true));
        }
    }
}
