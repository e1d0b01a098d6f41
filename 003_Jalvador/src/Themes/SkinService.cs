/*
 * A process-wide holder of the active skin id and screen DPI, reached through the lazily created
 * Instance. RaiseSkinChanged stores the new values and, if either one changed, raises SkinChanged
 * and then PropertyChanged for each property that changed. ApplyCurrentDpi reads the screen's
 * horizontal DPI through the native device context and passes it in. Listeners that subscribe
 * through the WeakEventManager wrappers are not kept alive by the service.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Jalvador.Themes
{
    using Windows.Native;

    public class SkinService : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public void SubscribeSkinChanged(EventHandler<SkinChangedEventArgs> handler)
        {
            WeakEventManager<SkinService, SkinChangedEventArgs>
                .AddHandler(this, nameof(SkinChanged), handler);
        }

        public void UnsubscribeSkinChanged(EventHandler<SkinChangedEventArgs> handler)
        {
            WeakEventManager<SkinService, SkinChangedEventArgs>
                .RemoveHandler(this, nameof(SkinChanged), handler);
        }

        public event EventHandler<SkinChangedEventArgs> SkinChanged;

        public string SkinId { get; private set; }

        /// <summary>
        /// True while SkinId equals DefaultID, the light id; false before any skin is set, because
        /// SkinId starts out null.
        /// </summary>
        public bool IsDefaultSkin => SkinId == DefaultID;

        public int Dpi { get; private set; }

        public void RaiseSkinChanged(string skinId, int dpi)
        {
            // Both flags are taken before the properties are updated, because the later
            // notifications depend on them. For example, the same skin with the DPI going from 96
            // to 144 fires SkinChanged and only the Dpi notification.
            bool shouldRaiseSkinChange = SkinId != skinId;
            bool shouldRaiseDpiChange = Dpi != dpi;
            if (shouldRaiseSkinChange || shouldRaiseDpiChange)
            {
                SkinId = skinId;
                Dpi = dpi;
                SkinChanged?.Invoke(this, new SkinChangedEventArgs(skinId, dpi));
            }
            if (shouldRaiseSkinChange)
            {
                NotifyPropertyChanged(nameof(SkinId));
            }
            if (shouldRaiseDpiChange)
            {
                NotifyPropertyChanged(nameof(Dpi));
            }
        }

        public class SkinChangedEventArgs : EventArgs
        {
            public int Dpi { get; private set; }
            public string Skin { get; private set; } = DarkID;
            public SkinChangedEventArgs(string skin, int dpi)
            {
                Skin = skin;
                Dpi = dpi;
            }
        }

        public static readonly string LightID = "Light";
        public static readonly string DarkID = "Dark";
        public static readonly string DefaultID = LightID;

        private static SkinService s_instance = null;

        public static SkinService Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new SkinService();
                }

                return s_instance;
            }
        }

        /// <summary>
        /// A static flag read by ThemeSwitch; while it is false, skin changes swap no icon sets for
        /// DPI.
        /// </summary>
        public static bool DpiSwitchEnabled = false;

        public static void ApplyCurrentDpi(string skinId)
        {
            int dpiX;
            int dpiY;
            GetCurrentDpi(out dpiX, out dpiY);
            // Only the horizontal DPI is passed on as the service's Dpi.
            Instance.RaiseSkinChanged(skinId, dpiX);
        }

        public static void GetCurrentDpi(out int dpiX, out int dpiY)
        {
            // A zero window handle gets the device context of the whole screen, which is released
            // after both values are read.
            IntPtr dc = User32.GetDC(IntPtr.Zero);
            if (dc != IntPtr.Zero)
            {
                // LOGPIXELSX and LOGPIXELSY give logical pixels per inch, e.g. 96 at 100% scaling.
                dpiX = GDIWrapper.GetDeviceCaps(dc, DeviceCap.LOGPIXELSX);
                dpiY = GDIWrapper.GetDeviceCaps(dc, DeviceCap.LOGPIXELSY);
                User32.ReleaseDC(IntPtr.Zero, dc);
            }
            else
            {
                throw new ArgumentNullException("Failed to get DC.");
            }
        }
    }
}
