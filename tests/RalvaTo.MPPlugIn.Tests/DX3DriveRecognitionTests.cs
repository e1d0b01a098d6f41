using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models.EtherCAT;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using MC400SimulatorLib;
using Xunit;
using DX3ModbusDriveLoaderFilter = Jalvador.PlugIns.ComboDrive.RalvaToPlugIn.DX3ModbusDriveLoaderFilter;

namespace RalvaTo.MPPlugIn.Tests
{
    /// <summary>
    /// The DX3 descriptor picks its drive description by the servo model the drive reports (DX3ModbusDriveLoaderFilter):
    /// the model text is read from the drive's info registers 6..15, two characters each, over CoE through the
    /// controller stand-in on 127.0.0.1 and a free port, where the drive sits at slot 0, address 1001.
    /// </summary>
    public class DX3DriveRecognitionTests : IDisposable
    {
        /// <summary>
        /// The program's Controller carries WPF types, which Mono cannot load: this IController hands the data link the
        /// command queue and keeps the objects attached to it (the SDO channel lock), as the Controller does.
        /// </summary>
        private class ControllerOverPort : RealProxy
        {
            private readonly CommunicationsPort _port;
            private readonly Dictionary<string, object> _attached = new Dictionary<string, object>();

            public ControllerOverPort(CommunicationsPort port) : base(typeof(IController))
            {
                _port = port;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object result = null;
                switch (call.MethodName)
                {
                    case "get_CommandQueue":
                        result = _port.CommandQueue;
                        break;
                    case "GetAttachedObject":
                        _attached.TryGetValue((string)call.Args[0], out result);
                        break;
                    case "SetAttachedObject":
                        _attached[(string)call.Args[0]] = call.Args[1];
                        break;
                    default:
                        throw new NotSupportedException(call.MethodName);
                }
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        private const uint ModelObject = 0x2000;
        private readonly SimulatedController simulated = new SimulatedController(IPAddress.Loopback, 0);
        private readonly CommunicationsPort port = new CommunicationsPort();
        private readonly DataLink_EtherCAT dataLink;

        public DX3DriveRecognitionTests()
        {
            simulated.Start();
            simulated.PlugEtherCATSlave(0, 1001);
            var context = Context();
            Assert.True(port.CreateTCP("127.0.0.1", (short)simulated.CommandPort, 0, 0, 2000, false, context), context.Error.ErrorString);
            Assert.True(port.Open(CommunicationsCapability_t.mpe, context), context.Error.ErrorString);
            dataLink = new DataLink_EtherCAT(1001, 0, (IController)new ControllerOverPort(port).GetTransparentProxy(), null);
            DriveReports("DX3-000AFA");
        }

        public void Dispose()
        {
            dataLink.Dispose();
            port.Close(CommunicationsCapability_t.all);
            simulated.Dispose();
        }

        private static ICommunicationsContext Context() => new TimeoutCommunicationsContext(5000);

        /// <summary>
        /// Stores the model in the drive, as it keeps it: two characters a register, the first in the high byte.
        /// </summary>
        private void DriveReports(string model)
        {
            for (uint number = 6; number <= 15; number++)
            {
                int i = (int)(number - 6) * 2;
                int high = i < model.Length ? model[i] : 0, low = i + 1 < model.Length ? model[i + 1] : 0;
                var context = Context();
                Assert.True(CO.ExecuteCANOpenWrite(port.CommandQueue, 0, 1001, ModelObject, number, CO.DataType.UNSIGNED16, ((high << 8) | low).ToString(), context), context.Error.ErrorString);
            }
        }

        /// <summary>
        /// A description for a model pattern, with the model registers and one parameter.
        /// </summary>
        private static driveData_t Description(string modelPattern, deviceType_t type = deviceType_t.EtherCAT)
        {
            var parameters = Enumerable.Range(6, 10).Select(n => new deviceParameter_t
            {
                number = (uint)n,
                type = deviceParameterType_t.Info,
                dataType = paramDataType_t.UINT16Type,
                canOpenAddressInfo = new addressInfo_t { index = ModelObject, subIndex = (uint)n },
            }).ToList();
            parameters.Add(new deviceParameter_t { number = 100, type = deviceParameterType_t.Direct, name = "Pn100" });
            return new driveData_t { Name = "Jalvador DX3", model = modelPattern, Type = type, parameters = parameters.ToArray() };
        }

        [Fact]
        public void PassFilter_TakesTheDescriptionWhoseModelPatternMatchesTheModelTheDriveReports()
        {
            var filter = new DX3ModbusDriveLoaderFilter(deviceType_t.EtherCAT);
            var dx3 = Description("^DX3-000A");

            Assert.Same(dx3, filter.PassFilter(dx3, dataLink, Context()));
            Assert.Null(filter.PassFilter(Description("^DX3-000B"), dataLink, Context()));
            // a description for another bus is not taken, whatever its model
            Assert.Null(filter.PassFilter(Description("^DX3-000A", deviceType_t.IEC61800_Drive_EtherCAT), dataLink, Context()));
        }

        [Fact]
        public void PassFilter_PatchesACopyOfTheDescriptionWithTheUpdateForTheModel()
        {
            var dx3 = Description("^DX3-000A");
            var update = new deviceDataUpdate_t
            {
                model = "^DX3",
                parametersUpdate = new[]
                {
                    new deviceParameterUpdate_t { model = "AFA$", action = actionList_t.updateOrCreate, number = 100, isAdvancedParameter = true },
                    new deviceParameterUpdate_t { model = "AFA$", action = actionList_t.create, number = 101, name = "Pn101" },
                    new deviceParameterUpdate_t { model = "000B", action = actionList_t.remove, number = 100 },
                },
            };

            var patched = new DX3ModbusDriveLoaderFilter(null).PassFilter(dx3, dataLink, Context(), new[] { update });

            Assert.NotSame(dx3, patched);
            Assert.True(patched.parameters.Single(p => p.number == 100).isAdvancedParameter);
            Assert.Equal(deviceParameterType_t.Direct, patched.parameters.Single(p => p.number == 101).type);
            // the loaded description stays as it was for the other drives
            Assert.False(dx3.parameters.Single(p => p.number == 100).isAdvancedParameter);
            Assert.DoesNotContain(dx3.parameters, p => p.number == 101);
        }
    }
}
