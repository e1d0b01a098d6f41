using Jalvador.SharedLibrary;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    public class ClipboardHelperTests
    {
        [Fact]
        public void TheFragmentStartsAfterABodyTagWithAttributes()
        {
            var html = ClipboardHelper.PrepareHtmlForClipboard("<html><body class=\"report\">Hi</body></html>");

            Assert.EndsWith("<html><body class=\"report\"><!--StartFragment-->Hi<!--EndFragment--></body></html>", html);
        }
    }
}
