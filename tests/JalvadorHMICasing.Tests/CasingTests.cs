using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Jalvador.HMI.Casing;
using Jalvador.HMIClient;
using Xunit;

namespace JalvadorHMICasing.Tests
{
    public class CasingTests
    {
        static void Press(Control button)
        {
            var args = new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0);
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { args });
            typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { args });
        }

        // The client's screen as Program makes it, wrapped in the casing. The controller on the free
        // port takes the connection and never answers, so the screen stays at "Connecting".
        static void InCasing(Action<JalvadorEngineForm, CaseForm> test)
        {
            var controller = new TcpListener(IPAddress.Loopback, 0);
            controller.Start();
            string dir = Path.Combine(Path.GetTempPath(), "casing-test");
            Directory.CreateDirectory(dir);
            Program.config = new JalvadorEngineConfig { MCAddress = "127.0.0.1", Port = ((IPEndPoint)controller.LocalEndpoint).Port,
                Timeout = 60000, TGDDirectory = dir, ExternalFlashRootDirectory = dir, Status = JalvadorEngineConfig.TGIStatus.TGI_OK };
            try
            {
                using (var screen = new JalvadorEngineForm(Program.config, Size.Empty))
                using (var casing = new CaseForm())
                {
                    casing.EmbedScreen(screen);
                    test(screen, casing);
                }
            }
            finally
            {
                controller.Stop();
            }
        }

        [Fact]
        public void PendantButtonsSendTheirScanCodesThroughTeachBox()
        {
            InCasing((screen, casing) =>
            {
                var keys = new List<string>();
                screen.GlobalKbdHook += (code, up) => keys.Add(code + (up ? " up" : " down"));
                Press(casing.Controls["btnJ1Minus"]);
                Press(casing.Controls["btnLeftSettings"]);
                Assert.Equal(new[] { "9 down", "9 up", "1 down", "1 up" }, keys);
            });
        }

        [Fact]
        public void AToggleReleasedOutsideKeepsItsState()
        {
            InCasing((screen, casing) =>
            {
                Control emergency = casing.Controls["chkEmergency"];
                typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(emergency, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0) });
                typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(emergency, new object[] { new MouseEventArgs(MouseButtons.Left, 1, -20, -20, 0) });
                Assert.False((bool)emergency.GetType().GetProperty("Checked").GetValue(emergency, null));
            });
        }

        [Fact]
        public void IndicatorsFollowTeachBoxDataChanged()
        {
            InCasing((screen, casing) =>
            {
                // the LEDs are kept only while the teach box module is up, which it is not here
                typeof(TeachBox).GetProperty("IsInitialized").SetValue(null, true, null);
                try
                {
                    screen.LED1 = true;
                    screen.LED3 = true;
                    Assert.Equal(1, ((BmpAreaIndicator)casing.Controls["ledIndicator1"]).State);
                    Assert.Equal(0, ((BmpAreaIndicator)casing.Controls["ledIndicator2"]).State);
                    Assert.Equal(1, ((BmpAreaIndicator)casing.Controls["ledIndicator3"]).State);
                }
                finally
                {
                    TeachBox.Shutdown();
                }
            });
        }
    }
}
