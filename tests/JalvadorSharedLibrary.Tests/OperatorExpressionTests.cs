using System;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    public class OperatorExpressionTests
    {
        /// <summary>
        /// A process variable whose value is set by the test, as a controller read would set it.
        /// </summary>
        private class NumberVariable : IProcessVariable
        {
            public string VariablePath => "VR(1)";
            public Type Type => typeof(double);
            public string VariableType => "ST_VARIANT";
            public string RuntimeValue { get; private set; }
            public bool HasRuntimeValue => RuntimeValue != null;
            public bool IsRuntimeValueValid => RuntimeValue != null;
            public string SourceString(ICommunicationsContext context) { return null; }
            public event EventHandler RuntimeValueChanged;
            public void Subscribe(ICommunicationsContext context) { }
            public void Unsubscribe() { }
            public bool UpdateRuntimeValue(ICommunicationsContext context, bool force, string variableInstanceName) { return true; }
            public void AddRef() { }
            public void RemoveRef() { }
            public void Dispose() { }

            public void Read(double value)
            {
                RuntimeValue = value.ToString();
                RuntimeValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [Fact]
        public void ABitOfAVariableWithAFractionalValueIsShown()
        {
            var variable = new NumberVariable();
            var bit = OperatorRuntimeValueProviderBuilder.BuildOperatoExpresion("VR(1).1", _ => variable);

            variable.Read(6.25);

            Assert.Equal("1", bit.RuntimeValue);
        }
    }
}
