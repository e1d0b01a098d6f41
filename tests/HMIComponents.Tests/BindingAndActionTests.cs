using System.Collections.Generic;
using Jalvador.HMIComponents;
using Xunit;

namespace HMIComponents.Tests
{
    public class BindingAndActionTests
    {
        // The designer converts a control's binding between the stored (TGD) form and the
        // expression the user edits.
        [Fact]
        public void BindingsConvertBetweenStoredAndExpressionForms()
        {
            var validator = new TGDValidator(null);
            Assert.Equal("VR(10)", validator.MCSourceToExpression("VR:10"));
            Assert.Equal("TABLE:5", validator.ExpressionToMCSource("TABLE(5)"));
        }

        // Device variable bindings take their names from the shared list of known device
        // variables; only the writable ones can be set.
        [Fact]
        public void DeviceVariableBindingsFollowTheKnownList()
        {
            var output = MCSourceBase.FromExpression("DV_OUT(2)", 0);
            Assert.IsType<MCSourceToDV_XXX>(output);
            Assert.True(output.IsEditable);
            Assert.Equal("DV_OUT(2)", output.TGDString);
            Assert.False(MCSourceBase.FromExpression("DV_IN(2)", 0).IsEditable);
        }

        // A single input bit reads as on or off; a range of inputs reads as the number its bits
        // make.
        [Fact]
        public void InputRangeReadsAsANumber()
        {
            Assert.False(MCSourceBase.FromExpression("IN(4)", 0).IsNumericValueType);
            Assert.True(MCSourceBase.FromExpression("IN(4,7)", 0).IsNumericValueType);
        }

        // A binding expression is writable when it names one target, maybe scaled by constants.
        [Fact]
        public void OnlyAssignableExpressionsAreWritable()
        {
            Assert.True(MCSourceBase.IsExpressionWritable("VR(1)*10"));
            Assert.False(MCSourceBase.IsExpressionWritable("10"));
            Assert.False(MCSourceBase.IsExpressionWritable("(VR(1)"));
        }

        // An increment added in the designer has no value until the user types one.
        [Fact]
        public void IncrementWithoutValueStillSerialises()
        {
            var action = new EventActionIncDec { Target = MCSourceBase.FromExpression("VR(1)") };
            Assert.Equal("Exec;VR(1)=VR(1)+\"\"", action.TGDString);
        }

        // Event actions are stored in the design as TGD action strings, with their comment.
        [Fact]
        public void EventActionsSerialiseToTheirStoredForms()
        {
            Assert.Equal("Exec;VR(3)=5 ' set speed", EventActionBase.FromExpression("VR(3)=5 ' set speed", 0).TGDString);
            var table = EventActionBase.FromExpression("TABLE(5, 7)", 0);
            Assert.Equal("VS;TABLE:5;7", table.TGDString);
            Assert.Equal("TABLE(5,7)", new TGDValidator(null).TGDActionToExpression(table.TGDString));
        }

        // A stored "VS;target;value" action keeps a value that holds ';' when it is loaded again.
        [Fact]
        public void SetVariableActionKeepsSemicolonsInItsValue()
        {
            const string stored = "VS;PROGRAM:name:MAIN:-1;a;b";
            Assert.Equal(stored, EventActionBase.FromTGDAction(stored).TGDString);
        }

        // An IF block left open is reported by the event's action list.
        [Fact]
        public void ActionListReportsUnclosedBlock()
        {
            var list = new EventActionList();
            list.Actions.Add(EventActionBase.FromExpression("IF VR(1)=1 THEN", 0));
            list.Actions.Add(EventActionBase.FromExpression("VR(3)=5", 0));
            Assert.False(list.ValidateNodeData(null, "Button1", null));
            Assert.Contains("Missing ENDIF statement", list.PrivateValidationErrors);
        }

        // A toggle followed by more text is no toggle: the whole statement is kept.
        [Fact]
        public void ToggleWithTrailingTextKeepsTheWholeStatement()
        {
            Assert.Equal("Exec;VR(1)=VR(1)=0+5", EventActionBase.FromExpression("VR(1)=VR(1)=0+5", 0).TGDString);
        }

        // A bracketed sub-expression ends at its closing bracket, and "$" starts a hexadecimal
        // number, also at the end of the text.
        [Fact]
        public void ExpressionParserSplitsBracketsAndHexNumbers()
        {
            var parser = new ExpressionParser();
            var tokens = new List<ExpressionParser.TokenType>();
            var t = new ExpressionParser.Token();
            const string s = "(1) + $1F";
            for (int pos = 0; parser.NextToken(s, pos, s.Length, ref t) && !t.IsError; pos = t.Segment.start + t.Segment.length)
                tokens.Add(t.TokenType);
            Assert.Equal(new[] { ExpressionParser.TokenType.BracketExpr, ExpressionParser.TokenType.Add, ExpressionParser.TokenType.HexNum }, tokens.ToArray());
        }

        // Letters straight after a number make it a bad number, not a longer one.
        [Fact]
        public void ExpressionParserRejectsANumberRunningIntoLetters()
        {
            var t = new ExpressionParser.Token();
            Assert.True(new ExpressionParser().NextToken("12ab", 0, 4, ref t));
            Assert.Equal(ExpressionParser.TokenType.ErrDecimalNumber, t.TokenType);
        }

        // A quote that is never closed comes back Unknown, not as the type of the token before it.
        [Fact]
        public void ExpressionParserRejectsAnUnclosedQuote()
        {
            var parser = new ExpressionParser();
            var t = new ExpressionParser.Token();
            parser.NextToken("+ \"ab", 0, 5, ref t);
            parser.NextToken("+ \"ab", 1, 5, ref t);
            Assert.Equal(ExpressionParser.TokenType.Unknown, t.TokenType);
        }
    }
}
