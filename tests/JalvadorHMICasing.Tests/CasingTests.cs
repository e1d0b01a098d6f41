using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Jalvador.HMI.Casing;
using Xunit;

namespace JalvadorHMICasing.Tests
{
    // The casing reaches the client's screen and its TeachBox only by reflection; this screen has the
    // members the casing looks for.
    public class Screen : Form
    {
        public bool IsCasingIOEnabled { get { return false; } }
        public bool IsMainFormActive { get; private set; }
        public bool Connected { get { return false; } }
        public event EventHandler ConnectedChanged;
        public void ShowOptions(string pageName) { }
        void doExit(int exitValue, bool startDesktop) { }
    }

    public class CasingTests
    {
        static void Press(Control button)
        {
            var args = new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0);
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { args });
            typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { args });
        }

        [Fact]
        public void PendantButtonsSendTheirScanCodesAndLedsFollowDataChanged()
        {
            using (var screen = new Screen())
            using (var casing = new CaseForm())
            {
                casing.EmbedScreen(screen);
                Jalvador.HMIClient.TeachBox.Keys.Clear();

                Press(casing.Controls["btnJ1Minus"]);
                Press(casing.Controls["btnLeftSettings"]);
                Assert.Equal(new[] { "9 down", "9 up", "1 down", "1 up" }, Jalvador.HMIClient.TeachBox.Keys);

                Jalvador.HMIClient.TeachBox.RaiseDataChanged(5, 0);
                Assert.Equal(1, ((BmpAreaIndicator)casing.Controls["ledIndicator1"]).State);
                Assert.Equal(0, ((BmpAreaIndicator)casing.Controls["ledIndicator2"]).State);
                Assert.Equal(1, ((BmpAreaIndicator)casing.Controls["ledIndicator3"]).State);
                Assert.Equal(screen.Size, casing.GetScreenSize());
            }
        }
    }
}

namespace Jalvador.HMIClient
{
    // Test double of the client's TeachBox: records the keys it is sent and raises DataChanged.
    static class TeachBox
    {
        internal delegate void DataChangedDelegate(uint data1, uint data2);
        internal static event DataChangedDelegate DataChanged;
        public static readonly List<string> Keys = new List<string>();

        static void KeyPressed(int keyId, bool up)
        {
            Keys.Add(keyId + (up ? " up" : " down"));
        }

        public static void RaiseDataChanged(uint data1, uint data2)
        {
            DataChanged(data1, data2);
        }
    }
}
