using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Jalvador.HMI.Controls;
using Jalvador.HMIClient;
using Xunit;

namespace HMIClient.Tests
{
    /// <summary>
    /// The keypad's key commands (KeypadBase.StrCmd), and the popup keypad.
    /// </summary>
    public class KeypadTests
    {
        [Fact]
        public void LoadCommandGivesTheLayoutNameAfterTheSpace()
        {
            int next;
            Assert.Equal("Numeric", KeypadBase.StrCmd.NextParam("{LOAD} Numeric", KeypadBase.StrCmd.Load.Length, out next));
        }

        // A popup keypad is made and styled before it is first shown.
        [Fact]
        public void PopupKeypadIsStyledBeforeItIsShown()
        {
            using (var keypad = new TVBVirtKeyBoard { ButtonBackColor = Color.Gray })
            {
                Assert.Equal(Color.Gray, keypad.ButtonBackColor);
            }
        }
    }
}
