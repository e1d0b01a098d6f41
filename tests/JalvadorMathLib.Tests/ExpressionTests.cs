using System;
using Jalvador.MathLib.Expressions;
using Xunit;

namespace JalvadorMathLib.Tests
{
    public class ExpressionTests
    {
        private class Variables : IExternalValueProvider, IValueProvider
        {
            public double Speed;
            public string Type => NumberValue._Type;
            public IValue ProvideValue() => new NumberValue { Value = Speed, HasValidValue = true };
            public IValueProvider CreateProvider(string token) => token == "SPEED" ? this : null;
        }

        [Fact]
        public void ArithmeticExpressionReadsVariableOnEveryEvaluation()
        {
            var vars = new Variables { Speed = 10 };
            var tokens = new[] { "(", "SPEED", "+", "2", ")", "*", "3", "-", "2", "^", "3", "^", "2" };
            var expr = ArithmeticExpressionBuilder.BuildExpression(tokens, 0, tokens.Length - 1, vars, null);

            Assert.Equal((10 + 2) * 3 - 512.0, (double)expr.ProvideValue().Value);
            vars.Speed = 1;
            Assert.Equal(9 - 512.0, (double)expr.ProvideValue().Value);
        }

        [Fact]
        public void BooleanExpressionCombinesComparisons()
        {
            var vars = new Variables { Speed = 10 };
            var tokens = new[] { "SPEED", ">", "5", "AND", "SPEED", "<=", "2", "*", "10", "OR", "NOT", "(", "SPEED", "<>", "0", ")" };
            var expr = BooleanExpressionBuilder.BuildExpression(tokens, 0, tokens.Length - 1, vars, null);

            Assert.Equal(BoolValue._Type, expr.Type);
            Assert.True((bool)expr.ProvideValue().Value);
            vars.Speed = 30;
            Assert.False((bool)expr.ProvideValue().Value);
            vars.Speed = 0;
            Assert.True(expr.ProvideValue().HasValidValue);
            Assert.True((bool)expr.ProvideValue().Value);
        }

        [Fact]
        public void ModuloByADivisorBelowOneGivesNaNAsDivisionByZeroDoes()
        {
            var tokens = new[] { "7", "MOD", "0.5" };
            IValue value = ArithmeticExpressionBuilder.BuildExpression(tokens, 0, tokens.Length - 1, null, null).ProvideValue();

            Assert.True(value.HasValidValue);
            Assert.True(double.IsNaN((double)value.Value));
        }

        [Fact]
        public void MalformedExpressionsThrowTheirMessages()
        {
            var e = Assert.Throws<ArgumentException>(() =>
                ArithmeticExpressionBuilder.BuildExpression(new[] { "1", "+" }, 0, 1, null, null));
            Assert.Equal("The given expression is invalid.", e.Message);

            e = Assert.Throws<ArgumentException>(() =>
                ArithmeticExpressionBuilder.BuildExpression(new[] { "(", "1", "+", "2" }, 0, 3, null, null));
            Assert.Equal("Expected closing ')'.", e.Message);

            e = Assert.Throws<ArgumentException>(() =>
                BooleanExpressionBuilder.BuildExpression(new[] { "1", "2" }, 0, 1, null, null));
            Assert.Equal("An argument is missing.", e.Message);

            var n = Assert.Throws<ArgumentNullException>(() =>
                ArithmeticExpressionBuilder.BuildExpression(new[] { "SPEED" }, 0, 0, null, null));
            Assert.Contains("Unrecognized token 'SPEED'.", n.Message);
        }
    }
}
