namespace Jalvador.Themes
{
    using System;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media;
    using Windows.Native;

    /// <summary>
    /// Base of the application's windows and dialogs: places itself relative to an element
    /// (CenterWindowOnFrameworkElement), can keep its size inside the screen's work area
    /// (ClampSize) and can drop buttons from its title bar.
    /// </summary>
    public class TWindow : Window
    {
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x00010000;
        private const int WS_MINIMIZEBOX = 0x00020000;
        private const int WS_SYSMENU = 0x00080000;

        private FrameworkElement _anchor;
        private WindowLocation _location;
        private bool _placeOnLoad;
        private int _styleBitsToRemove;

        public TWindow()
        {
            Loaded += OnTWindowLoaded;
        }

        /// <summary>
        /// When true, the window's maximum size is the work area of the screen, so a large
        /// dialog never runs off screen.
        /// </summary>
        public bool ClampSize { get; set; }

        /// <summary>
        /// Places the window at location relative to element once it has its size. A null
        /// element or one that is not on screen leaves the startup location as it is.
        /// </summary>
        public void CenterWindowOnFrameworkElement(FrameworkElement element, WindowLocation location = WindowLocation.Center)
        {
            _anchor = element;
            _location = location;
            if (element == null || location == WindowLocation.DontCare)
                return;

            WindowStartupLocation = WindowStartupLocation.Manual;
            if (IsLoaded)
                Place();
            else
                _placeOnLoad = true;
        }

        public void HideMinimizeAndMaximizeButtons()
        {
            RemoveStyleBits(WS_MINIMIZEBOX | WS_MAXIMIZEBOX);
        }

        public void HideMinimizeButton()
        {
            RemoveStyleBits(WS_MINIMIZEBOX);
        }

        /// <summary>
        /// Removes the system menu, and with it the close button (Alt+F4 still closes).
        /// </summary>
        public void HideCloseButton()
        {
            RemoveStyleBits(WS_SYSMENU);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Buttons hidden before the window had a handle are removed now.
            if (_styleBitsToRemove != 0)
                RemoveStyleBits(_styleBitsToRemove);
        }

        private void RemoveStyleBits(int bits)
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            if (hwnd == IntPtr.Zero)
            {
                _styleBitsToRemove |= bits;
                return;
            }
            int style = User32.GetWindowLong(hwnd, GWL_STYLE);
            User32.SetWindowLong(hwnd, GWL_STYLE, style & ~bits);
        }

        private void OnTWindowLoaded(object sender, RoutedEventArgs e)
        {
            if (ClampSize)
            {
                Rect workArea = SystemParameters.WorkArea;
                MaxWidth = Math.Min(MaxWidth, workArea.Width);
                MaxHeight = Math.Min(MaxHeight, workArea.Height);
            }
            if (_placeOnLoad)
            {
                _placeOnLoad = false;
                Place();
            }
        }

        private void Place()
        {
            if (PresentationSource.FromVisual(_anchor) == null)
                return;

            Window anchorWindow = Window.GetWindow(_anchor);
            Rect target;
            switch (_location)
            {
                case WindowLocation.CenterOwner:
                case WindowLocation.ParentWindowBoundaries:
                case WindowLocation.BelowWindow:
                case WindowLocation.ParentTopRight:
                    target = WindowRect(Owner ?? anchorWindow);
                    break;
                case WindowLocation.CenterApp:
                    target = WindowRect(Application.Current?.MainWindow ?? anchorWindow);
                    break;
                case WindowLocation.LastWindowActivated:
                    target = WindowRect(ActiveWindow() ?? anchorWindow);
                    break;
                case WindowLocation.CenterScreen:
                    target = SystemParameters.WorkArea;
                    break;
                case WindowLocation.Cursor:
                    target = new Rect(MousePosition(), new Size(0, 0));
                    break;
                default:
                    target = ElementRect(_anchor);
                    break;
            }
            if (target.IsEmpty)
                return;

            double width = ActualWidth;
            double height = ActualHeight;
            double left;
            double top;
            switch (_location)
            {
                case WindowLocation.BelowElement:
                case WindowLocation.BelowWindow:
                    left = target.Left;
                    top = target.Bottom;
                    break;
                case WindowLocation.BottomRight:
                    left = target.Right - width;
                    top = target.Bottom;
                    break;
                case WindowLocation.Right:
                    left = target.Right;
                    top = target.Top;
                    break;
                case WindowLocation.LeftCenter:
                    left = target.Left - width;
                    top = target.Top + (target.Height - height) / 2;
                    break;
                case WindowLocation.ParentTopRight:
                    left = target.Right - width;
                    top = target.Top;
                    break;
                case WindowLocation.Cursor:
                    left = target.Left;
                    top = target.Top;
                    break;
                default:
                    left = target.Left + (target.Width - width) / 2;
                    top = target.Top + (target.Height - height) / 2;
                    break;
            }

            // Kept inside the parent window where it fits, else inside the whole desktop.
            Rect bounds = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
                SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
            if (_location == WindowLocation.ParentWindowBoundaries && width <= target.Width && height <= target.Height)
                bounds = target;
            Left = Math.Max(bounds.Left, Math.Min(left, bounds.Right - width));
            Top = Math.Max(bounds.Top, Math.Min(top, bounds.Bottom - height));
        }

        private static Window ActiveWindow()
        {
            if (Application.Current == null)
                return null;
            foreach (Window w in Application.Current.Windows)
            {
                if (w.IsActive)
                    return w;
            }
            return null;
        }

        private static Rect WindowRect(Window window)
        {
            if (window == null || !window.IsLoaded)
                return Rect.Empty;
            if (window.WindowState == WindowState.Maximized)
                return ElementRect(window);
            return new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight);
        }

        /// <summary>
        /// The element's bounds on screen in logical units.
        /// </summary>
        private static Rect ElementRect(FrameworkElement element)
        {
            PresentationSource source = PresentationSource.FromVisual(element);
            if (source == null)
                return Rect.Empty;
            Matrix fromDevice = source.CompositionTarget.TransformFromDevice;
            Point topLeft = fromDevice.Transform(element.PointToScreen(new Point(0, 0)));
            Point bottomRight = fromDevice.Transform(element.PointToScreen(new Point(element.ActualWidth, element.ActualHeight)));
            return new Rect(topLeft, bottomRight);
        }

        private static Point MousePosition()
        {
            var pt = new POINT();
            User32.GetCursorPos(ref pt);
            return DPIScalingHelper.D2L(new Point(pt.X, pt.Y));
        }
    }
}
