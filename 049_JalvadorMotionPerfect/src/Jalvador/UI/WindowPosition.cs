/*
 * Captures a window's state, restore bounds and, for the main window, toolbar and status bar
 * visibility, and serializes them as one XML element with attributes. Restoring picks the screen
 * under the saved bounds, then maximizes, moves or applies the saved bounds. Exceptions in the
 * file and restore paths are swallowed, and a missing position ends with the window maximized.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Linq;
using System.Xml;
using Jalvador.MotionPerfect;
using Rectangle = System.Drawing.Rectangle;
using MessageBox = System.Windows.MessageBox;

namespace Jalvador.UI
{
    public class WindowPosition
    {
        /// <summary>
        /// Name of the XML element. FromFile returns null for a document whose root element has any
        /// other name.
        /// </summary>
        public const string _keyItem = "WindowPosition";

        private const string _keyState = "WindowState";
        private const string _keyNormalPos = "NormalPos";
        private const string _keyHideToolBar = "HideToolBar";
        private const string _keyHideStatusBar = "HideStatusBar";

        /// <summary>
        /// Invariant-culture conversion gives the same Rect text whatever the current culture, so
        /// saved files read back the same way.
        /// </summary>
        private static readonly RectConverter _rectConverter = new RectConverter();

        public Rect NormalPos { get; set; }
        public WindowState State { get; set; }
        public bool HideToolBar { get; set; }
        public bool HideStatusBar { get; set; }

        public static WindowPosition FromWindow(Window wnd)
        {
            var pos = new WindowPosition();
            pos.State = wnd.WindowState;
            // RestoreBounds holds the normal-state bounds even when the window is maximized or
            // minimized.
            pos.NormalPos = wnd.RestoreBounds;

            if (wnd is MainWindow)
            {
                var mw = wnd as MainWindow;
                // Stored inverted, so the default of false means the bar is shown.
                pos.HideStatusBar = !mw.__MenuItemStatusbar.IsChecked;
                pos.HideToolBar = !mw.__MenuItemToolbar.IsChecked;
            }

            return pos;
        }

        public void Apply(Window wnd)
        {
            wnd.Left = NormalPos.Left;
            wnd.Top = NormalPos.Top;
            wnd.Width = NormalPos.Width;
            wnd.Height = NormalPos.Height;
            // A saved Minimized state is not restored: the main window becomes Maximized and any
            // other window becomes Normal.
            wnd.WindowState = (State != WindowState.Minimized) ? State : (wnd is MainWindow) ? WindowState.Maximized : WindowState.Normal;
        }

        public void SaveAsXml(XmlWriter sw)
        {
            sw.WriteStartElement(_keyItem);
            sw.WriteAttributeString(_keyState, State.ToString());
            sw.WriteAttributeString(_keyNormalPos, _rectConverter.ConvertToInvariantString(NormalPos));
            // The hide flags are written only when true. On load, a missing attribute reads as an
            // empty string, TryParse fails, and the property keeps its false default.
            if (HideStatusBar)
            {
                sw.WriteAttributeString(_keyHideStatusBar, HideStatusBar.ToString());
            }
            if (HideToolBar)
            {
                sw.WriteAttributeString(_keyHideToolBar, HideToolBar.ToString());
            }
            sw.WriteEndElement();
            sw.Flush();
        }

        public bool TryLoadFromXml(XmlElement element)
        {
            try
            {
                // A missing or invalid state makes Enum.Parse throw, which returns false. State
                // may already be set when a later step throws, so the object can be partly
                // updated.
                State = (WindowState)Enum.Parse(typeof(WindowState), element.GetAttribute(_keyState));
                NormalPos = (Rect)_rectConverter.ConvertFromInvariantString(element.GetAttribute(_keyNormalPos));
                bool hideStatusBar;
                if (bool.TryParse(element.GetAttribute(_keyHideStatusBar), out hideStatusBar))
                {
                    HideStatusBar = hideStatusBar;
                }
                bool hideToolBar;
                if (bool.TryParse(element.GetAttribute(_keyHideToolBar), out hideToolBar))
                {
                    HideToolBar = hideToolBar;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static WindowPosition FromFile(string filename)
        {
            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            // Load exceptions are not caught here. RestoreWindowPositionFromFile catches them.
            document.Load(filename);

            if (document.DocumentElement == null || document.DocumentElement.Name != _keyItem)
            {
                return null;
            }

            var pos = new WindowPosition();
            if (!pos.TryLoadFromXml(document.DocumentElement))
            {
                return null;
            }

            return pos;
        }

        public void SaveToFile(string filename)
        {
            try
            {
                // FileMode.Create overwrites an existing file. Any write failure is silently
                // ignored.
                using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite))
                using (XmlTextWriter xstream = new XmlTextWriter(fs, Encoding.UTF8))
                {
                    xstream.Formatting = Formatting.Indented;
                    xstream.Indentation = 4;
                    xstream.WriteStartDocument();
                    SaveAsXml(xstream);
                    xstream.WriteEndDocument();
                }
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Builds the same attributes as SaveAsXml, but adds the hide flags only for the main
        /// window. Returns the element text, or null on any exception.
        /// </summary>
        public string GetXmlSettings(bool isForMainWindow)
        {
            try
            {
                System.Xml.Linq.XElement root = new System.Xml.Linq.XElement(_keyItem
                    , new System.Xml.Linq.XAttribute(_keyState, State.ToString())
                    , new System.Xml.Linq.XAttribute(_keyNormalPos, _rectConverter.ConvertToInvariantString(NormalPos)));

                if (isForMainWindow)
                {
                    if (HideStatusBar)
                    {
                        root.Add(new System.Xml.Linq.XAttribute(_keyHideStatusBar, HideStatusBar.ToString()));
                    }
                    if (HideToolBar)
                    {
                        root.Add(new System.Xml.Linq.XAttribute(_keyHideToolBar, HideToolBar.ToString()));
                    }
                }

                return root.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void SaveWindowPositionToFile(Window wnd, string filename)
        {
            try
            {
                FromWindow(wnd).SaveToFile(filename);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes itself before maximizing, so it runs once per subscription.
        /// MaximizeWindowToWorkingArea attaches it when the window is not yet loaded.
        /// </summary>
        private void MaximizeOnLoad(object sender, EventArgs args)
        {
            var wnd = sender as Window;
            if (wnd != null)
            {
                wnd.Loaded -= MaximizeOnLoad;
                wnd.WindowState = WindowState.Maximized;
            }
        }

        /// <summary>
        /// An empty filename or a failed load leaves pos null, and RestoreWindowPosition then
        /// maximizes the window.
        /// </summary>
        public static void RestoreWindowPositionFromFile(MainWindow wnd, string filename)
        {
            WindowPosition pos = null;
            if (!string.IsNullOrEmpty(filename))
            {
                try
                {
                    pos = FromFile(filename);
                }
                catch (Exception)
                {
                }
            }
            RestoreWindowPosition(wnd, pos);
        }

        public static void RestoreWindowPosition(Window wnd, WindowPosition position)
        {
            try
            {
                if (position != null)
                {
                    var posTopLeft = Windows.Native.DPIScalingHelper.L2D(position.NormalPos.TopLeft);
                    var posSize = Windows.Native.DPIScalingHelper.L2D((Point)position.NormalPos.Size);
                    // The stored bounds are passed through L2D and truncated to int for a
                    // System.Drawing rectangle. Screen.FromRectangle then picks the screen that
                    // holds the largest part of it.
                    var screen = Screen.FromRectangle(new Rectangle((int)posTopLeft.X, (int)posTopLeft.Y, (int)posSize.X, (int)posSize.Y));

                    // Decision order: a saved Maximized state maximizes on that screen. Bounds
                    // that miss the working area maximize the main window, or only move any other
                    // window, keeping its current size. Otherwise the saved bounds are applied.
                    if (position.State == WindowState.Maximized)
                    {
                        MaximizeWindowToWorkingArea(screen.WorkingArea, wnd, position);
                    }
                    else if (!IsWindowVisibleInWorkingArea(screen.WorkingArea, position))
                    {
                        if (wnd is MainWindow)
                        {
                            MaximizeWindowToWorkingArea(screen.WorkingArea, wnd, position);
                        }
                        else
                        {
                            BringIntoView(screen.WorkingArea, wnd);
                        }
                    }
                    else
                    {
                        position.Apply(wnd);
                    }

                    // Bar visibility is restored whichever placement branch ran.
                    if (wnd is MainWindow)
                    {
                        var mw = wnd as MainWindow;
                        mw.__MenuItemStatusbar.IsChecked = !position.HideStatusBar;
                        mw.__MenuItemToolbar.IsChecked = !position.HideToolBar;
                    }
                }
                else
                {
                    wnd.WindowState = WindowState.Maximized;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Moves the window's top-left corner to the working area's top-left, converted with D2L.
        /// The size is left unchanged.
        /// </summary>
        private static void BringIntoView(Rectangle workingArea, Window wnd)
        {
            var v = Windows.Native.DPIScalingHelper.D2L(new Point(workingArea.Left, workingArea.Top));
            var v2 = Windows.Native.DPIScalingHelper.D2L(new Point(workingArea.Width, workingArea.Height));
            wnd.Left = v.X;
            wnd.Top = v.Y;
        }

        private static void MaximizeWindowToWorkingArea(Rectangle workingArea, Window wnd, WindowPosition pos)
        {
            var v = Windows.Native.DPIScalingHelper.D2L(new Point(workingArea.Left, workingArea.Top));
            var v2 = Windows.Native.DPIScalingHelper.D2L(new Point(workingArea.Width, workingArea.Height));

            // Dropping to Normal first means the size and position set below become the normal
            // bounds that restore returns to.
            if (wnd.WindowState == WindowState.Maximized)
            {
                wnd.WindowState = WindowState.Normal;
            }

            // Clamps the size to the working area and centers the window. Example: a 2000x800
            // window in a 1920x1040 area at (0,0) becomes 1920x800 with Left 0 and Top 120.
            wnd.Width = Math.Min(wnd.Width, v2.X);
            wnd.Height = Math.Min(wnd.Height, v2.Y);
            wnd.Left = v.X + (v2.X - wnd.Width) / 2;
            wnd.Top = v.Y + (v2.Y - wnd.Height) / 2;

            if (wnd.IsLoaded)
            {
                wnd.WindowState = WindowState.Maximized;
            }
            else
            {
                // Removing before adding keeps a single subscription of the same handler on the
                // same pos when this runs again before Loaded.
                wnd.Loaded -= pos.MaximizeOnLoad;
                wnd.Loaded += pos.MaximizeOnLoad;
            }
        }

        /// <summary>
        /// Compares the saved bounds, truncated to int, with the D2L-converted working area, and
        /// only an overlapping area counts. Example: bounds at (-3000, 0) sized 800x600 end at x =
        /// -2200, miss a 1920x1040 area at (0,0), and return false.
        /// </summary>
        private static bool IsWindowVisibleInWorkingArea(Rectangle workingArea, WindowPosition pos)
        {
            var v = Windows.Native.DPIScalingHelper.D2L(new Point(workingArea.Left, workingArea.Top));
            var v2 = Windows.Native.DPIScalingHelper.D2L(new Point(workingArea.Width, workingArea.Height));

            Rectangle workArea = new Rectangle((int)v.X, (int)v.Y, (int)v2.X, (int)v2.Y);
            Rectangle posRect = new Rectangle((int)pos.NormalPos.Left, (int)pos.NormalPos.Top, (int)pos.NormalPos.Width, (int)pos.NormalPos.Height);
            return workArea.IntersectsWith(posRect);
        }
    }
}
