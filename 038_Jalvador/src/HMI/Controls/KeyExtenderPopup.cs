using System;
using System.Drawing;
using System.Windows.Forms;

using Jalvador.HMI.Controls.Rendering;

namespace Jalvador.HMI.Controls
{
    /// <summary>
    /// The small borderless window that opens over a pressed key and offers the key's extra
    /// characters (a row of the layout) around it. It closes when the mouse is released.
    /// </summary>
    internal class KeyExtenderPopup : Form
    {
        private readonly KeyExtenderPopupContent _content;
        private bool _windowCreated;

        public KeyExtenderPopup(KeypadBase owner, KeypadBase.Key key, LayoutDef.Row row, int btnHGap, int btnVGap, RenderParamDictionary renderParams)
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;

            _content = new KeyExtenderPopupContent(this, owner._defaultRenderParams);
            _content.Dock = DockStyle.Fill;
            Controls.Add(_content);

            // The key's rectangle on screen is the pivot the extra keys are laid out around.
            Rectangle pivot = owner.RectangleToScreen(key.DrawRect);
            Rectangle bounds = _content.CreateAndLoadLayout(pivot, row, btnHGap, btnVGap, renderParams);
            if (!bounds.IsEmpty)
            {
                Bounds = bounds;
                _windowCreated = true;
            }
        }

        /// <summary>True when a layout for the keys could be made.</summary>
        public bool IsWindowCreated
        {
            get { return _windowCreated; }
        }

        public KeyExtenderPopupContent Content
        {
            get { return _content; }
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }
    }
}
