using System;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.ControllerServices;
using MC400SimulatorLib;
using Xunit;

namespace MotionPerfect.Tests
{
    public class ControllerServicesTests
    {
        /// <summary>
        /// The program's Controller carries WPF types, which Mono cannot load; this IController answers the
        /// members the services read from a Connection made as the Controller makes it.
        /// </summary>
        private class ControllerOverConnection : RealProxy
        {
            private readonly Connection _connection;
            private readonly ConnectionSettings _settings;

            public ControllerOverConnection(Connection connection, ConnectionSettings settings) : base(typeof(IController))
            {
                _connection = connection;
                _settings = settings;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object result;
                switch (call.MethodName)
                {
                    case "get_CommandQueue": result = _connection.CommandQueue; break;
                    case "get_ConnectionSettings": result = _settings; break;
                    case "get_IsConnected": result = _connection.IsConnected; break;
                    default:
                        // events are added and removed, nothing else is read
                        Type type = ((MethodInfo)call.MethodBase).ReturnType;
                        result = type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                        break;
                }
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void TheValidationServiceHasTheControllerParseACommand()
        {
            using (var simulated = new SimulatedController(IPAddress.Loopback, 0))
            {
                simulated.Start();
                ConnectionSettings settings = ConnectionSettingsEthernet.CreateFromParams("127.0.0.1",
                    simulated.CommandPort.ToString(), "3240", string.Empty, string.Empty, string.Empty, string.Empty);
                var connection = new Connection();
                connection.Connect(settings, new SimpleCommunicationsContext());
                try
                {
                    var provider = new ControllerServiceProvider((IController)new ControllerOverConnection(connection, settings).GetTransparentProxy());
                    provider.Register<ValidationService>(true);
                    var validation = provider.GetService<ValidationService>();

                    Assert.True(validation.ValidateCommand("PRINT 1+2", out string error, out int code), error);
                    Assert.False(validation.ValidateCommand("PRINT (1+", out error, out code));
                    Assert.False(string.IsNullOrEmpty(error));
                }
                finally
                {
                    connection.Disconnect();
                }
            }
        }
    }
}
