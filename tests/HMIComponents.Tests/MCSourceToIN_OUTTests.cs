using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Jalvador.HMIComponents;
using Jalvador.TGDLib;
using Xunit;

namespace HMIComponents.Tests
{
    public class MCSourceToIN_OUTTests
    {
        // A controller with 16 digital inputs that reads up to 8 of them at once, answering both
        // validator interfaces as the designer does; its MC is the controller itself.
        private class Controller : RealProxy
        {
            public Controller(Type type) : base(type) { }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object result = null;
                if (call.MethodName == "get_MC")
                    result = new Controller(typeof(IMCValidator)).GetTransparentProxy();
                else if (call.MethodName == "IsINIndexValid")
                    result = (int)call.Args[0] >= 0 && (int)call.Args[0] < 16;
                else if (call.MethodName == "IsINRangeValid")
                    result = (int)call.Args[0] >= 0 && (int)call.Args[0] < 16 && (int)call.Args[1] - (int)call.Args[0] > 0 && (int)call.Args[1] - (int)call.Args[0] <= 8;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        // A range of inputs is checked by its first and last input.
        [Fact]
        public void InputRangeIsCheckedByItsEnds()
        {
            var validator = (IValidatorContext)new Controller(typeof(IValidatorContext)).GetTransparentProxy();
            var source = MCSourceBase.FromExpression("IN(8,15)", 0);
            Assert.True(source.ValidateNodeData(validator, "Lamp1", null));
        }
    }
}
