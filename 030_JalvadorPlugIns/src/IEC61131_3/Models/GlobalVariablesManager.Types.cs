using Jalvador.SharedLibrary.Global;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public partial class GlobalVariablesManager
    {
        /// <summary>
        /// True when the IEC type is of the kind TIEC and the global data type of the kind TGlobal;
        /// both are given out as those kinds (null when false).
        /// </summary>
        private static bool AreFromTypes<TIEC, TGlobal>(IECObjectType iecType, DataType dataType, out TIEC typedIEC, out TGlobal typedGlobal)
            where TIEC : IECObjectType
            where TGlobal : DataType
        {
            typedIEC = iecType as TIEC;
            typedGlobal = dataType as TGlobal;
            if (typedIEC == null || typedGlobal == null)
            {
                typedIEC = null;
                typedGlobal = null;
                return false;
            }
            return true;
        }
    }
}
