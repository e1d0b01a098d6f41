using System;
using System.IO;
using System.Windows.Forms;
using Jalvador.HMI.Support;

namespace Jalvador.HMIClient
{
    /// <summary>
    /// The panel's teach box module: the native device module (ECD: device id, licences,
    /// design decryption) and the panel LEDs. It is initialized only when the native module
    /// answers with the device id; until then designs are not loaded (DesignLicence) and the
    /// LEDs read off. The optional configuration file is only checked for presence.
    /// A casing (Jalvador.HMI.Casing.CaseFormBase) finds KeyPressed and DataChanged by reflection:
    /// its keys come in as teach box keys, and DataChanged gives it the LEDs, LED1 in bit 0 of data1.
    /// </summary>
    internal static class TeachBox
    {
        public const int LED_COUNT = 8;

        private static readonly bool[] s_Leds = new bool[LED_COUNT];
        private static JalvadorEngineForm s_Owner;

        internal delegate void DataChangedDelegate(uint data1, uint data2);
        internal static event DataChangedDelegate DataChanged;

        public static bool IsInitialized { get; private set; }

        public static void Init(Form owner, string configFile)
        {
            Array.Clear(s_Leds, 0, s_Leds.Length);
            s_Owner = owner as JalvadorEngineForm;
            if (!String.IsNullOrEmpty(configFile) && !File.Exists(configFile))
                TelteRix.WriteLine("Teach box configuration {0} not found", configFile);
            try
            {
                byte[] id = new byte[128];
                int size = id.Length;
                IsInitialized = ECD_Helper.__tbox_get_id(id, ref size) == ECD_Status.ECD_OK;
            }
            catch (Exception ex)
            {
                // DllNotFoundException / EntryPointNotFoundException: the module is missing
                IsInitialized = false;
                TelteRix.WriteLine("Teach box module not available: " + ex.Message);
            }
            TelteRix.WriteLine("Teach box {0}", IsInitialized ? "initialized" : "not initialized");
        }

        public static void Shutdown()
        {
            IsInitialized = false;
            Array.Clear(s_Leds, 0, s_Leds.Length);
        }

        public static bool get_led(int led)
        {
            return IsInitialized && led >= 0 && led < LED_COUNT && s_Leds[led];
        }

        public static void set_led(int led, bool on)
        {
            if (IsInitialized && led >= 0 && led < LED_COUNT && s_Leds[led] != on)
            {
                s_Leds[led] = on;
                if (DataChanged != null)
                {
                    uint data1 = 0;
                    for (int i = 0; i < LED_COUNT; i++)
                        if (s_Leds[i])
                            data1 |= 1u << i;
                    DataChanged(data1, 0);
                }
            }
        }

        static void KeyPressed(int keyId, bool up)
        {
            if (s_Owner != null)
                s_Owner.TeachBoxKey((uint)keyId, up);
        }
    }
}
