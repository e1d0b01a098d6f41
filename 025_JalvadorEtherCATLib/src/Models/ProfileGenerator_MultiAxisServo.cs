/*
 * Allows automatic generation only when the device's AType is exactly "POSITION", "SPEED" or
 * "TORQUE", compared case-sensitively, and both the Rx and the Tx simple PDO setup lists contain a
 * setup whose Match accepts the device. A null device or a null list gives false.
 */
using System.Collections.Generic;
using System.Linq;
using Jalvador.EtherCATLib.Interfaces;

namespace Jalvador.EtherCATLib.Models
{
    class ProfileGenerator_MultiAxisServo : ProfileGenerator
    {
        public override bool CanAutoGenerate(Device device, IEnumerable<IPDOSimpleSetup> simpleRxPDOSetups, IEnumerable<IPDOSimpleSetup> simpleTxPDOSetups)
        {
            if (device == null)
                return false;

            if (device.AType != "POSITION" && device.AType != "SPEED" && device.AType != "TORQUE")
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
