using Jalvador.SharedLibrary;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    public class CharBufferTests
    {
        [Fact]
        public void IsEmptyOnlyWhileNothingIsBuffered()
        {
            var buffer = new CharBuffer(16);
            Assert.True(buffer.IsEmpty());
            buffer.PuData("PRINT".ToCharArray(), 0, 5);
            Assert.False(buffer.IsEmpty());
            char[] chunk = null;
            int read;
            Assert.True(buffer.Read(ref chunk, out read, 0));
            Assert.True(buffer.IsEmpty());
        }
    }
}
