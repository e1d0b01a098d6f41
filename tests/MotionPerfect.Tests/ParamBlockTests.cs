using System;
using System.Linq;
using System.Net;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect;
using MC400SimulatorLib;
using Xunit;

namespace MotionPerfect.Tests
{
    /// <summary>
    /// The parameter blocks that the program's ParamBlockHandler keeps on the controller, as it keeps them: its limits
    /// (Initialise), a block defined (AllocateBlock), its values read (UpdateValues), one set (SetParamValue) and the
    /// block deleted (ReleaseBlock), sent with 017's PRMBLK over the program's connection to the controller stand-in.
    /// The handler itself sends them through MPSingletons, whose IApplication Mono cannot load (it names WPF types).
    /// </summary>
    public class ParamBlockTests
    {
        // runs the test against a stand-in of its own, over the program's connection to it
        private static void Connected(Action<CommandQueue, ICommunicationsContext> test)
        {
            using (var standIn = new SimulatedController(IPAddress.Loopback, 0))
            {
                standIn.Start();
                ControllerConnection connection;
                var controller = ConnectedController.Create(standIn, out connection);
                try
                {
                    test(controller.CommandQueue, new SimpleCommunicationsContext());
                }
                finally
                {
                    connection.Disconnect();
                }
            }
        }

        [Fact]
        public void ABlockOfVariablesIsReadBackGivesTheChangedValueAfterASetAndIsDeleted()
        {
            Connected((queue, context) =>
            {
                int maxBlocks, maxItems;
                Assert.True(PRMBLK.ExecuteGetMaxDataBlocks(queue, out maxBlocks, context), context.Error.ErrorString);
                Assert.True(PRMBLK.ExecuteGetMaxItemsPerBlock(queue, out maxItems, context), context.Error.ErrorString);
                for (int i = 0; i < 3; i++)
                    Assert.True(VR.ExecuteSet(queue, 10 + i, i + 0.5, context), context.Error.ErrorString);

                // more names than one command line holds
                var names = new[] { "10..12" }.Concat(Enumerable.Range(100, 20).Select(n => n.ToString())).ToArray();
                Assert.True(PRMBLK.ExecuteSetItems(queue, maxBlocks - 1, new PRMBLK.ItemsList_t(PRMBLK.BlockType_t.VR, names), false, context), context.Error.ErrorString);
                var values = new PRMBLK.ItemValue_t[maxItems];
                Assert.True(PRMBLK.ExecuteGetValues(queue, maxBlocks - 1, true, ref values, context), context.Error.ErrorString);
                Assert.Equal(23, values.Count(v => v.paramIndex >= 0));
                Assert.Equal(new[] { "0.5", "1.5", "2.5", "0" }, values.Take(4).Select(v => v.value));

                Assert.True(PRMBLK.ExecuteSetValue(queue, maxBlocks - 1, new PRMBLK.ItemValue_t { paramIndex = 1, value = "7.25" }, context), context.Error.ErrorString);
                Assert.True(PRMBLK.ExecuteGetValues(queue, maxBlocks - 1, false, ref values, context), context.Error.ErrorString);
                Assert.Equal(new[] { "1:7.25" }, values.Where(v => v.paramIndex >= 0).Select(v => v.paramIndex + ":" + v.value));
                double vr;
                Assert.True(VR.ExecuteGet(queue, 11, out vr, context), context.Error.ErrorString);
                Assert.Equal(7.25, vr);

                PRMBLK.ItemsList_t items;
                Assert.True(PRMBLK.ExecuteDeleteBlock(queue, maxBlocks - 1, context), context.Error.ErrorString);
                Assert.True(PRMBLK.ExecuteGetItemsList(queue, maxBlocks - 1, out items, context), context.Error.ErrorString);
                Assert.Equal(PRMBLK.BlockType_t.Invalid, items.blockType);
            });
        }

        // the axes' block (AxisInfoFetcher's names) read for several axes in one request, a line per axis
        [Fact]
        public void AnAxisBlockIsReadPerAxisAndAfterAMoveOnlyThatAxisPositionHasChanged()
        {
            Connected((queue, context) =>
            {
                var axes = new[] { 0, 1, 2, 3 };
                var items = new PRMBLK.ItemsList_t(PRMBLK.BlockType_t.Axis, "ATYPE", "SLOT_NUMBER", "AXISSTATUS", "ERRORMASK", "DPOS");
                Assert.True(PRMBLK.ExecuteSetItems(queue, 0, items, false, context), context.Error.ErrorString);
                PRMBLK.ItemValue_t[] values = null;
                Assert.True(PRMBLK.ExecuteGetValuesForAxes(queue, 0, true, ref values, context, axes), context.Error.ErrorString);
                Assert.Equal(axes.SelectMany(a => Enumerable.Range(0, 5).Select(p => a + "/" + p)), values.Select(v => v.axisIndex + "/" + v.paramIndex));
                Assert.Equal("-1", values[6].value);

                Assert.True(MOVE.Execute(queue, 2, 10, context), context.Error.ErrorString);
                Assert.True(PRMBLK.ExecuteGetValuesForAxes(queue, 0, false, ref values, context, axes), context.Error.ErrorString);
                Assert.Equal(new[] { "2/4:10" }, values.Where(v => v.paramIndex >= 0).Select(v => v.axisIndex + "/" + v.paramIndex + ":" + v.value));
            });
        }
    }
}
