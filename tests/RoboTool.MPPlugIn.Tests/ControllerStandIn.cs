using System;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using MC400SimulatorLib;
using Xunit;

namespace RoboTool.MPPlugIn.Tests
{
    /// <summary>
    /// The controller stand-in on 127.0.0.1 and a free port, reached through a 017 port, behind an
    /// IController as the robot data service reads it. The program's Controller (and the host's
    /// IApplication, through which MPSingletons reaches it) carries WPF types Mono cannot load; this
    /// proxy answers what the service asks.
    /// </summary>
    public sealed class ControllerStandIn : IDisposable
    {
        public readonly SimulatedController Simulator = new SimulatedController(IPAddress.Loopback, 0);
        public readonly CommunicationsPort Port = new CommunicationsPort();
        public readonly IController Controller;
        private readonly ControllerProxy _controllerProxy;

        public ControllerStandIn()
        {
            Simulator.Start();
            var context = Context();
            Assert.True(Port.CreateTCP("127.0.0.1", (short)Simulator.CommandPort, 0, 0, 2000, false, context), context.Error.ErrorString);
            Assert.True(Port.Open(CommunicationsCapability_t.mpe, context), context.Error.ErrorString);
            _controllerProxy = new ControllerProxy();
            Controller = (IController)_controllerProxy.GetTransparentProxy();
        }

        public CommandQueue Queue => Port.CommandQueue;

        public static ICommunicationsContext Context()
        {
            return new TimeoutCommunicationsContext(5000);
        }

        /// <summary>
        /// What the host's controller hands to AsyncMessage handlers (the channel 9 messages).
        /// </summary>
        public void RaiseAsyncMessage(string message)
        {
            _controllerProxy.AsyncMessage?.Invoke(Controller, message);
        }

        public void Dispose()
        {
            Port.Close(CommunicationsCapability_t.all);
            Simulator.Dispose();
        }

        private static IMessage Return(IMethodCallMessage call, object result)
        {
            if (result == null)
            {
                Type type = ((MethodInfo)call.MethodBase).ReturnType;
                result = type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            }
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }

        private class ControllerProxy : RealProxy
        {
            public AsyncControllerEventMessageHandler AsyncMessage;

            public ControllerProxy() : base(typeof(IController))
            {
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                switch (call.MethodName)
                {
                    case "add_AsyncMessage": AsyncMessage += (AsyncControllerEventMessageHandler)call.Args[0]; return Return(call, null);
                    case "remove_AsyncMessage": AsyncMessage -= (AsyncControllerEventMessageHandler)call.Args[0]; return Return(call, null);
                    default: return Return(call, null);    // other events are added and removed; the state reads Disconnected
                }
            }
        }
    }
}
