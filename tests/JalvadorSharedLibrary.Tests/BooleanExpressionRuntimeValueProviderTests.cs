using System.Linq;
using Jalvador.MathLib.Expressions;
using Jalvador.SharedLibrary;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    public class BooleanExpressionRuntimeValueProviderTests
    {
        /// <summary>
        /// A condition that always evaluates to the given boolean.
        /// </summary>
        private class ConstantCondition : IValueProvider
        {
            private readonly bool _value;
            public ConstantCondition(bool value) { _value = value; }
            public string Type => BoolValue._Type;
            public IValue ProvideValue() { return new BoolValue { Value = _value, HasValidValue = true }; }
        }

        [Fact]
        public void AValidUpdateTellsItsWatchers()
        {
            var variable = new BooleanExpressionRuntimeValueProvider(new ConstantCondition(true), Enumerable.Empty<IProcessVariable>());
            int changes = 0;
            variable.RuntimeValueChanged += (s, e) => changes++;

            Assert.True(variable.UpdateRuntimeValue(null, true, null));
            Assert.Equal("True", variable.RuntimeValue);
            Assert.Equal(1, changes);
        }
    }
}
