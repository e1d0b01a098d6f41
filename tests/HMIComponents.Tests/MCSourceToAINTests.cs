using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Jalvador.HMIComponents;
using Jalvador.TGDLib;
using Xunit;

namespace HMIComponents.Tests
{
    public class MCSourceToAINTests
    {
        // A controller with 4 analog channels and no digital inputs, answering both validator
        // interfaces; its MC is the controller itself.
        private class Controller : RealProxy
        {
            public Controller(Type type) : base(type) { }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object result = null;
                if (call.MethodName == "get_MC")
                    result = new Controller(typeof(IMCValidator)).GetTransparentProxy();
                else if (call.MethodName == "IsAINIndexValid")
                    result = (int)call.Args[0] < 4;
                else if (call.MethodName == "IsINIndexValid")
                    result = false;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        // An analog channel is checked against the controller's analog channels, not its
        // digital inputs.
        [Fact]
        public void AnalogIndexIsCheckedAgainstTheAnalogChannels()
        {
            var validator = (IValidatorContext)new Controller(typeof(IValidatorContext)).GetTransparentProxy();
            var source = new MCSourceToAIN { Index = 3, IOType = MCSourceToAIN.AnalogIOType.IN };
            Assert.True(source.ValidateNodeData(validator, "Lamp1", null));
            Assert.True(source.HasValidIndex);
        }
    }
}
