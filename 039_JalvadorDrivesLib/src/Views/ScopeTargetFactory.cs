/*
 * Singleton factory that turns a raw address into a scope target named by its hex address.
 */
using Jalvador.BaseLib;
using static Jalvador.DrivesLib.Models.Component_Scope;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.DrivesLib.Views
{
    public class ScopeTargetFactory : Singleton<ScopeTargetFactory>, IAddressItemFactory
    {
        public IAddressItem CreateItem(uint address)
        {
            // The name uses at least four uppercase hex digits, so address 26 becomes "0x001A" and
            // 74565 becomes "0x12345".
            return new ScopeTarget(string.Format("0x{0:X4}", address), address, paramDataType_t.uint16, false, null, uint.MaxValue);
        }
    }
}
