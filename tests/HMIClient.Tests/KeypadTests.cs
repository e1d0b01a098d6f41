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

        // Tapping the address box of the controller address form opens the form's keypad on it.
        [Fact]
        public void AddressFormOpensItsKeypadOnTap()
        {
            using (var form = new MCAddressForm(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), "127.0.0.1"))
            {
                var address = form.Controls["textBox_MCAddress"];
                typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(address, new object[] { EventArgs.Empty });
                Assert.Single(form.Controls.OfType<TVBVirtKeyBoard>());
            }
        }
    }
}
