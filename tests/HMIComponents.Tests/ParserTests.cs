using Jalvador.HMIComponents;
using Xunit;

namespace HMIComponents.Tests
{
    public class ParserTests
    {
        // An event action line is split into its statement and its trailing comment, as
        // EventActionList does; a quote character inside a string is no comment.
        [Fact]
        public void ActionLineSplitsAtCommentOutsideQuotes()
        {
            Assert.Equal(7, Parser.FindCommentSuffix("VR(1)=5 ' start speed", 0));
            Assert.Equal(-1, Parser.FindCommentSuffix("PRINT \"it's\"", 0));
        }

        // Panel names of DisplayPanel/OpenKeyPad actions may be "Page:Control" or ":Control".
        [Fact]
        public void PageAndControlReferences()
        {
            Assert.True(Parser.IsPageAndCtrlRef("Main:Button1"));
            Assert.True(Parser.IsPageAndCtrlRef(":Button1"));
            Assert.False(Parser.IsPageAndCtrlRef("Button1"));
            Assert.False(Parser.IsPageAndCtrlRef("Main:Button 1"));
        }
    }
}
