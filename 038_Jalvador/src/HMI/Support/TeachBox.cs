using System;
using System.IO;
using System.Windows.Forms;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// The teach box of the operator panel: its LEDs. It is present only where a teach box
    /// configuration file is given and found; otherwise IsInitialized stays false, LEDs read off
    /// and setting them does nothing.
    /// </summary>
    internal static class TeachBox
    {
        public const int LED_COUNT = 8;

        private static readonly bool[] s_Leds = new bool[LED_COUNT];
        private static Form s_Owner;

        public static bool IsInitialized { get; private set; }

        public static void Init(Form owner, string configFile)
        {
            s_Owner = owner;
            IsInitialized = !String.IsNullOrEmpty(configFile) && File.Exists(configFile);
            Array.Clear(s_Leds, 0, s_Leds.Length);
            TelteRix.WriteLine("Teach box {0}", IsInitialized ? "initialized from " + configFile : "not present");
        }

        public static void Shutdown()
        {
            IsInitialized = false;
            s_Owner = null;
            Array.Clear(s_Leds, 0, s_Leds.Length);
        }

        public static bool get_led(int led)
        {
            return IsInitialized && led >= 0 && led < LED_COUNT && s_Leds[led];
        }

        public static void set_led(int led, bool on)
        {
            if (IsInitialized && led >= 0 && led < LED_COUNT)
                s_Leds[led] = on;
        }
    }
}
