// Stands in for AvalonDock's DockingManager (AvalonDock): the docking control. A plain stand-in control: it
// keeps its layout model, documents source and active content and draws none of them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using AvalonDock.Controls;
using AvalonDock.Layout;

namespace AvalonDock
{
    public class DockingManager : Control
    {
        private LayoutRoot _layout = new LayoutRoot();
        private object _activeContent;
        private readonly List<LayoutFloatingWindowControl> _floatingWindows = new List<LayoutFloatingWindowControl>();

        /// <summary>
        /// The layout model; a new one is announced by LayoutChanging before and LayoutChanged
        /// after it takes the place of the old.
        /// </summary>
        public LayoutRoot Layout
        {
            get { return _layout; }
            set
            {
                if (_layout == value)
                {
                    return;
                }
                LayoutChanging?.Invoke(this, EventArgs.Empty);
                _layout = value ?? new LayoutRoot();
                LayoutChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public ILayoutUpdateStrategy LayoutUpdateStrategy { get; set; }

        public IEnumerable DocumentsSource { get; set; }

        public object ActiveContent
        {
            get { return _activeContent; }
            set
            {
                if (_activeContent != value)
                {
                    _activeContent = value;
                    ActiveContentChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The windows that show the layout's floating windows (none are shown here).
        /// </summary>
        public IEnumerable<LayoutFloatingWindowControl> FloatingWindows
        {
            get { return _floatingWindows; }
        }

        public event EventHandler LayoutChanging;
        public event EventHandler LayoutChanged;
        public event EventHandler ActiveContentChanged;
    }
}
