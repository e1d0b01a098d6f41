using System;
using System.Globalization;
using System.Threading;
using Jalvador.HMI.Support;
using Xunit;

namespace HMIClient.Tests
{
    /// <summary>
    /// The HMI expression language as the pages evaluate it: Operation.ParseExpression and the
    /// built-in functions (Func*).
    /// </summary>
    public class ExpressionTests
    {
        static object Eval(string expr)
        {
            IDataPoint dp = Operation.ParseExpression(expr, 0, expr.Length, null, false);
            int session;
            return dp.GetValue(out session);
        }

        [Fact]
        public void StringFunctionsEvaluate()
        {
            Assert.Equal("he", Eval("LEFT(\"hello\",2)"));
            Assert.Equal("llo", Eval("RIGHT(\"hello\",3)"));
            Assert.Equal("ell", Eval("MID(\"hello\",1,3)"));
            Assert.Equal("HELLO", Eval("UCASE(\"hello\")"));
            Assert.Equal(5, Convert.ToInt32(Eval("LEN(\"hello\")")));
        }

        [Fact]
        public void DecimalConstantsAreWholeNumbers()
        {
            // a plain decimal constant must keep all its digits (it was parsed as hexadecimal-style
            // text without its first character)
            Assert.Equal(42.0, Convert.ToDouble(Eval("42")));
            Assert.Equal(7.0, Convert.ToDouble(Eval("ABS(-7)")));
        }

        [Fact]
        public void ArithmeticAndConversions()
        {
            Assert.Equal(7.0, Convert.ToDouble(Eval("1+2*3")));
            Assert.Equal(12.5, Convert.ToDouble(Eval("VAL(\"12.5\")")));
            Assert.Equal(3.0, Convert.ToDouble(Eval("INT(3.9)")));
            Assert.Equal(65.0, Convert.ToDouble(Eval("ASC(\"A\")")));
            Assert.Equal("A", Eval("CHR(65)"));
        }

        [Fact]
        public void NegatedOperandsOnBothSidesOfComparison()
        {
            // each unary minus takes one operand; counting it as two stopped the reduction early
            // and returned the right side alone (-2)
            Assert.Equal(false, Eval("-1 < -2"));
            Assert.Equal(true, Eval("-2*3=-6"));
        }

        [Fact]
        public void DecimalConstantUnderCommaCulture()
        {
            // expressions write decimals with a point whatever the machine's culture
            CultureInfo old = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(2.5, Convert.ToDouble(Eval("2.5"), CultureInfo.InvariantCulture));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = old;
            }
        }

        [Fact]
        public void InstrFindsSubstring()
        {
            Assert.Equal(2, Convert.ToInt32(Eval("INSTR(1,\"abcdef\",\"cd\")")));
            Assert.Equal(-1, Convert.ToInt32(Eval("INSTR(\"abc\",\"x\")")));
        }

        [Fact]
        public void CaseTakesEachConstantOfItsList()
        {
            // the statement ends where its comment starts
            const string line = "CASE 1, 3, 7 ' odd";
            var handler = (StatementEventHandler_CASE)StatementEventHandler.FromString(line, 0, line.IndexOf('\''), null, 0);
            Assert.Equal(new long[] { 1, 3, 7 }, handler.Values.ToArray());
        }
    }
}
