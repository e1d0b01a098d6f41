using System.Collections.Generic;
using System.Linq;
using Jalvador.LadderEditorCore;
using Jalvador.LadderEditorCore.Models;
using Xunit;

namespace JalvadorLadderEditorCore.Tests
{
    public class ProgramLoaderTests
    {
        // start/stop rung: a start contact with a hold contact in parallel below it, a stop contact, a set coil
        static Program StartStopProgram()
        {
            var program = new Program();
            var network = new Network(program, 0);
            program.BeginEditElements().Add(network);
            program.FinishEditElements();
            network.Label = "Network 0";
            network.Comment = "motor on/off";
            new Contact(network, ContactType.XIC) { Text = "start", Row = 0, Column = 0 };
            new Branch(network, null) { Row = 0, Column = 1, Height = 2 };
            new Contact(network, ContactType.XIC) { Text = "motor", Row = 1, Column = 0 };
            new Contact(network, ContactType.XIO) { Text = "stop", Row = 0, Column = 2 };
            new Coil(network, CoilType.OTS) { Text = "motor", Row = 0, Column = 3 };
            return program;
        }

        [Fact]
        public void SavedProgramLoadsBackTheSameNetwork()
        {
            string text = ProgramSerializator.Serialize(StartStopProgram());
            Assert.StartsWith("Network", text);

            var loaded = new Program();
            ProgramLoader.Load(loaded, text, null);

            Network network = loaded.Networks.Single();
            Assert.False(loaded.IsModified);
            Assert.Equal("Network 0", network.Label);
            Assert.Equal("motor on/off", network.Comment);
            Assert.Equal(new[] { "start", "", "motor", "stop", "motor" }, network.Cells.Select(c => c.Text));
            Assert.Equal(CoilType.OTS, network.Cells.OfType<Coil>().Single().CoilType);
            Assert.Equal(ContactType.XIO, network.Cells.OfType<Contact>().ElementAt(2).ContactType);
            // the branch written row by row is one branch two rows high again
            Branch branch = network.Cells.OfType<Branch>().Single();
            Assert.Equal(2, branch.Height);
            Assert.Equal(text, ProgramSerializator.Serialize(loaded));
        }

        [Fact]
        public void UndoSnapshotSplitIntoWordsRestoresTheNetwork()
        {
            Network network = StartStopProgram().Networks.Single();
            string snapshot = ProgramSerializator.Serialize(network, true);

            // as the editor's undo does: empty the network, then read the snapshot split on white space
            network.Clear();
            var words = new Queue<string>(snapshot.Split());
            Assert.True(ProgramLoader.ReadNetworkFromString(words, ref network, network.Owner, null));
            network.SortAndOptimizeLines();
            Assert.Equal("motor on/off", network.Comment);
            Assert.Equal(5, network.Cells.Count());

            Network none = null;
            Assert.False(ProgramLoader.ReadNetworkFromString(new Queue<string>(new[] { "Network", "\"x\"" }), ref none, network.Owner, null));
        }
    }
}
