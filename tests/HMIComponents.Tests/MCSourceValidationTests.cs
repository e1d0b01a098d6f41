using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Jalvador.HMIComponents;
using Jalvador.TGDLib;
using Xunit;

namespace HMIComponents.Tests
{
    /// <summary>
    /// A binding's source checked against the controller, as the designer does.
    /// </summary>
    public class MCSourceValidationTests
    {
        // A controller with 4 analog channels and the given number of digital inputs, reading up
        // to 8 inputs at once, answering both validator interfaces; its MC is the controller itself.
        private class Controller : RealProxy
        {
            private readonly int _inputs;

            public Controller(Type type, int inputs) : base(type) { _inputs = inputs; }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object result = null;
                if (call.MethodName == "get_MC")
                    result = new Controller(typeof(IMCValidator), _inputs).GetTransparentProxy();
                else if (call.MethodName == "IsAINIndexValid")
                    result = (int)call.Args[0] < 4;
                else if (call.MethodName == "IsINIndexValid")
                    result = (int)call.Args[0] >= 0 && (int)call.Args[0] < _inputs;
                else if (call.MethodName == "IsINRangeValid")
                    result = (int)call.Args[0] >= 0 && (int)call.Args[0] < _inputs && (int)call.Args[1] - (int)call.Args[0] > 0 && (int)call.Args[1] - (int)call.Args[0] <= 8;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        private static IValidatorContext Validator(int inputs)
        {
            return (IValidatorContext)new Controller(typeof(IValidatorContext), inputs).GetTransparentProxy();
        }

        // An analog channel is checked against the controller's analog channels, not its
        // digital inputs.
        [Fact]
        public void AnalogIndexIsCheckedAgainstTheAnalogChannels()
        {
            var source = new MCSourceToAIN { Index = 3, IOType = MCSourceToAIN.AnalogIOType.IN };
            Assert.True(source.ValidateNodeData(Validator(0), "Lamp1", null));
            Assert.True(source.HasValidIndex);
        }

        // A range of inputs is checked by its first and last input.
        [Fact]
        public void InputRangeIsCheckedByItsEnds()
        {
            var source = MCSourceBase.FromExpression("IN(8,15)", 0);
            Assert.True(source.ValidateNodeData(Validator(16), "Lamp1", null));
        }
    }
}
