using System;
using Jalvador.MotionPerfect;
using Jalvador.SharedLibrary;
using Xunit;

namespace MotionPerfect.Tests
{
    /// <summary>
    /// The terminal's input buffer drops its oldest chars to make room for a chunk that does not fit.
    /// </summary>
    public class TerminalInputBufferTests
    {
        [Fact]
        public void AChunkOverflowingAFewStoredCharsIsKeptWhole()
        {
            var buffer = (CharBuffer)Activator.CreateInstance(typeof(Solution).Assembly.GetType("Jalvador.MotionPerfect.TerminalInputBuffer"));
            buffer.Write(new string('a', 100).ToCharArray(), 0, 100);
            buffer.Write(new string('b', 16300).ToCharArray(), 0, 16300);

            char[] chunk = null;
            Assert.True(buffer.Read(ref chunk, out int read, 0));
            Assert.Equal(16300, read);
        }
    }
}
