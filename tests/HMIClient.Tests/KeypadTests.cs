using Jalvador.HMI.Controls;
using Xunit;

namespace HMIClient.Tests
{
    /// <summary>
    /// The keypad's key commands (KeypadBase.StrCmd).
    /// </summary>
    public class KeypadTests
    {
        [Fact]
        public void LoadCommandGivesTheLayoutNameAfterTheSpace()
        {
            int next;
            Assert.Equal("Numeric", KeypadBase.StrCmd.NextParam("{LOAD} Numeric", KeypadBase.StrCmd.Load.Length, out next));
        }
    }
}
