using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Checksum;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    public class DeviceHelpersTests
    {
        [Fact]
        public void OptionsAndTheirStringFollowEachOtherAndLevelsCascade()
        {
            string written = null;
            var helper = new StringOptionsHelper(new[] { "INIT", "PREOP", "SAFEOP", "OP" }, s => written = s, true);

            helper.UpdateOptions(" PREOP,,x ,PREOP");
            Assert.Equal(new[] { false, true, false, false, true }, helper.Options.Select(o => o.IsChecked));
            Assert.Equal(-1, helper.Options[4].Level);   // found only in the string
            Assert.Null(written);                         // reading the string does not write it back

            // checking a level checks every higher level too
            helper.Options[2].IsChecked = true;
            Assert.Equal("PREOP, SAFEOP, OP, x", written);

            // unchecking a level unchecks the lower ones, but not options without a level
            helper.Options[3].IsChecked = false;
            Assert.Equal("x", written);
        }

        [Fact]
        public void AParamBlockHelperForwardsUpdatesAndReleasesItsBlock()
        {
            var handler = new FakeBlockHandler();
            var updates = new List<IParamBlock>();
            var context = new SimpleCommunicationsContext();

            using (var helper = new ParamBlockHelper(context, handler, new PRMBLK.ItemsList_t(PRMBLK.BlockType_t.System, "A", "B"), updates.Add))
            {
                Assert.Same(handler.Block, helper.Block);
                handler.Block.RaiseUpdated();
                Assert.Equal(new IParamBlock[] { handler.Block }, updates);
            }
            Assert.Equal(1, handler.Block.Releases);

            // after a reset the block is gone: no more updates and nothing to release
            updates.Clear();
            var reset = new ParamBlockHelper(context, handler, new PRMBLK.ItemsList_t(PRMBLK.BlockType_t.System, "A"), updates.Add);
            var block = handler.Block;
            block.RaiseReset();
            block.RaiseUpdated();
            reset.Dispose();
            Assert.Null(reset.Block);
            Assert.Empty(updates);
            Assert.Equal(0, block.Releases);
        }

        [Fact]
        public void AFileChecksumIsTheCrc32OfAllItsBytes()
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, Encoding.ASCII.GetBytes("123456789"));
                Assert.Equal(0xCBF43926L, ImageTools.GetFileCrc32(path));

                // longer than one 2048-byte read
                var bytes = new byte[5000];
                for (int i = 0; i < bytes.Length; i++) bytes[i] = (byte)(i * 7);
                File.WriteAllBytes(path, bytes);
                var whole = new Crc32();
                whole.Update(bytes);
                Assert.Equal(whole.Value, ImageTools.GetFileCrc32(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        class FakeBlockHandler : IParamBlockHandler
        {
            public FakeBlock Block;
            public bool NotInitialised => false;
            public int MaxBlocks => 1;
            public int MaxParams => 10;
            public int FreeBlocks => 1;
            public object SyncRoot { get; } = new object();

            public IParamBlock AllocateBlock(PRMBLK.ItemsList_t items, ICommunicationsContext context)
            {
                return Block = new FakeBlock();
            }
        }

        class FakeBlock : IParamBlock
        {
            public int Releases;
            public PRMBLK.BlockType_t BlockType => PRMBLK.BlockType_t.System;
            public int NumParams => 0;
            public IEnumerable<string> Aliases => new string[0];
            public void AddBlockParams(bool removeOld, PRMBLK.ItemsList_t items, ICommunicationsContext context) { }
            public void ReleaseBlock(ICommunicationsContext context) { Releases++; }
            public bool SetParamValue(string paramAlias, string value, LOOKUP.SymbolType_t valueType, int axisIndex, ICommunicationsContext context) => false;
            public void UpdateValues(bool allValues, ICommunicationsContext context) { }
            public void UpdateValues(bool allValues, int axisIndex, ICommunicationsContext context) { }
            public void UpdateValues(bool allValues, int[] axisIndices, ICommunicationsContext context) { }
            public ParamInfo GetParamInfo(string paramAlias, int axisIndex = -1) => null;
            public IEnumerable<ParamInfo> GetParamInfos(int axisIndex = -1) => new ParamInfo[0];
            public event ParamBlockUpdatedDelegate BlockUpdated;
            public event ParamUpdatedDelegate ParamUpdated { add { } remove { } }
            public event ParamBlockResetDelegate BlockReset;
            public void RaiseUpdated() { BlockUpdated?.Invoke(this); }
            public void RaiseReset() { BlockReset?.Invoke(this); }
        }
    }
}
