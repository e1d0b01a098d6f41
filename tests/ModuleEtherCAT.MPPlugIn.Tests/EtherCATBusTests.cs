using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Jalvador.CommunicationsLibrary;
using MC400SimulatorLib;
using Xunit;

namespace ModuleEtherCAT.MPPlugIn.Tests
{
    /// <summary>
    /// A drive plugged into the controller stand-in's EtherCAT master (127.0.0.1, a free port), as the EtherCAT module
    /// and the drives' control ask after it through the controller's ETHERCAT functions: the module in its slot, the
    /// bus brought up and the drive found on it, the drive taken to bootstrap mode for its firmware and back, its CoE
    /// objects described and its profile. (The module control, the device and the drive model carry WPF types, which
    /// Mono cannot load, so the calls they make are made here.)
    /// </summary>
    public class EtherCATBusTests : IDisposable
    {
        private const uint Address = 1001;
        private readonly SimulatedController simulated = new SimulatedController(IPAddress.Loopback, 0);
        private readonly CommunicationsPort port = new CommunicationsPort();

        public EtherCATBusTests()
        {
            simulated.Start();
            simulated.PlugEtherCATSlave(0, Address, 734, 4097, 0);
            var context = Context();
            Assert.True(port.CreateTCP("127.0.0.1", (short)simulated.CommandPort, 0, 0, 2000, false, context), context.Error.ErrorString);
            Assert.True(port.Open(CommunicationsCapability_t.mpe, context), context.Error.ErrorString);
        }

        public void Dispose()
        {
            port.Close(CommunicationsCapability_t.all);
            simulated.Dispose();
        }

        private static ICommunicationsContext Context() => new TimeoutCommunicationsContext(5000);

        private ETHERCAT.State_e StateOf(uint slave)
        {
            var context = Context();
            Assert.True(ETHERCAT.ExecuteGetSlaveState(port.CommandQueue, 0, slave, out ETHERCAT.State_e state, context), context.Error.ErrorString);
            return state;
        }

        [Fact]
        public void APluggedDriveIsFoundOnTheBusAndTakenToBootstrapAndBack()
        {
            var queue = port.CommandQueue;
            var context = Context();
            // the controller's module list: slot 0 holds the EtherCAT module (045's EtherCATPlugIn.ID)
            Assert.True(COMMSTYPE.Execute(queue, 0, out int module, context), context.Error.ErrorString);
            Assert.Equal(42, module);

            // the module control brings the bus up and lists what it found
            var errors = new List<ETHERCAT.ErrorInfo_t>();
            Assert.True(ETHERCAT.ExecuteInitProtocol(queue, 0, out IEnumerable<ETHERCAT.DeviceInfo_t> devices, errors, context), context.Error.ErrorString);
            var drive = Assert.Single(devices);
            Assert.Equal(new uint?[] { 734, 4097 }, new[] { drive.vendorID, drive.productID });
            Assert.Equal(Address, drive.configured);
            Assert.Equal(0, Assert.Single(drive.axes).axis_no);
            Assert.True(ETHERCAT.ExecuteGetLinkStatus(queue, 0, out bool online, context) && online, context.Error.ErrorString);
            Assert.True(ETHERCAT.ExecuteGetMasterState(queue, 0, out ETHERCAT.State_e master, context), context.Error.ErrorString);
            Assert.Equal(ETHERCAT.State_e.Operational, master);

            // the drive control: bootstrap for a firmware download, then back
            Assert.True(ETHERCAT.ExecuteSetSlaveState(queue, 0, drive.configured, ETHERCAT.State_e.Bootstrap, context), context.Error.ErrorString);
            Assert.Equal(ETHERCAT.State_e.Bootstrap, StateOf(drive.position));
            Assert.True(ETHERCAT.ExecuteGetMasterState(queue, 0, out master, context) && master == ETHERCAT.State_e.Bootstrap, context.Error.ErrorString);
            Assert.True(ETHERCAT.ExecuteSetSlaveState(queue, 0, drive.configured, ETHERCAT.State_e.Operational, context), context.Error.ErrorString);
            Assert.Equal(ETHERCAT.State_e.Operational, StateOf(drive.configured));
            Assert.True(ETHERCAT.ExecuteIsSlaveOnline(queue, 0, drive.configured, out online, context) && online, context.Error.ErrorString);
        }

        [Fact]
        public void ASlavesCoEObjectsAreDescribedAndItsProfileKept()
        {
            var queue = port.CommandQueue;
            var context = Context();
            Assert.True(CO.ExecuteCANOpenWrite(queue, 0, Address, 0x6060, 0, CO.DataType.INTEGER8, "8", context), context.Error.ErrorString);

            Assert.True(ETHERCAT.CoE.ExecuteGetCoEObjectsList(queue, 0, Address, 1, out uint[] objects, context), context.Error.ErrorString);
            Assert.Equal(new uint[] { 0x6060 }, objects);
            Assert.True(ETHERCAT.CoE.ExecuteGetCoEObjectInfo(queue, 0, Address, 0x6060, out var info, context), context.Error.ErrorString);
            Assert.Equal(CO.DataType.INTEGER8, info.DataType);
            Assert.True(ETHERCAT.CoE.ExecuteGetCoEObjectEntryInfo(queue, 0, Address, 0x6060, 0, out var entry, context), context.Error.ErrorString);
            Assert.Equal(8u, entry.BitLength);
            // an object the slave does not hold has no description
            Assert.False(ETHERCAT.CoE.ExecuteGetCoEObjectInfo(queue, 0, Address, 0x6061, out info, Context()));

            // the profile the controller runs the node with (NODE_PROFILE, as MC_CONFIG sets it)
            Assert.True(SystemVariable.ExecuteSet(queue, "NODE_PROFILE(0,0)", "7", context), context.Error.ErrorString);
            Assert.True(SystemVariable.ExecuteGet(queue, "NODE_PROFILE(0,0)", out string profile, context), context.Error.ErrorString);
            Assert.Equal("7", profile);
        }
    }
}
