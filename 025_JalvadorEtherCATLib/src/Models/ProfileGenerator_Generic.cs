/*
 * Allows automatic generation only for a device whose AType is exactly "NONE", compared
 * case-sensitively, and only when both the Rx and Tx simple PDO setup lists hold at least one
 * setup whose Match accepts the device; a null device or list gives false.
 */
using System.Collections.Generic;
using System.Linq;
using Jalvador.EtherCATLib.Interfaces;

namespace Jalvador.EtherCATLib.Models
{
    class ProfileGenerator_Generic : ProfileGenerator
    {
        public override bool CanAutoGenerate(Device device, IEnumerable<IPDOSimpleSetup> simpleRxPDOSetups, IEnumerable<IPDOSimpleSetup> simpleTxPDOSetups)
        {
            if (device == null)
                return false;

            if (device.AType != "NONE")
                return false;

            if (simpleRxPDOSetups == null)
                return false;

            if (simpleRxPDOSetups.FirstOrDefault(s => s.Match(device)) == null)
                return false;

            if (simpleTxPDOSetups == null)
                return false;

            if (simpleTxPDOSetups.FirstOrDefault(s => s.Match(device)) == null)
                return false;

            return true;
        }
    }
}
