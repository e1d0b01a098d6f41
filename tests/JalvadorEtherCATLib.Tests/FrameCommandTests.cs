using System.Linq;
using Jalvador.EtherCATLib.ENI;
using Jalvador.EtherCATLib.Models.EniWrapper;
using Xunit;

namespace JalvadorEtherCATLib.Tests
{
    public class FrameCommandTests
    {
        [Fact]
        public void ALoadedLogicalAddressOfZeroIsSavedAgain()
        {
            var command = new FrameCommand();
            command.Load(new EtherCATConfigConfigCyclicFrameCmd
            {
                Cmd = 11,
                ItemsElementName = new[] { ItemsChoiceType2.Addr },
                Items = new[] { 0 },
                Item = 4
            });

            EtherCATConfigConfigCyclicFrameCmd saved = command.Save();

            Assert.Contains(ItemsChoiceType2.Addr, saved.ItemsElementName);
        }
    }
}
