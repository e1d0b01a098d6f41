/*
 * Lays out and paints a button face made of an optional image and optional text inside a
 * caller-supplied rectangle. Property setters clear a cached-layout flag only when the new value
 * differs from the old one. Draw first calls CalculateLayout, which recomputes the image
 * destination and the text rectangle only when that flag is clear or the rectangle has changed.
 * Draw then hands the image to the renderer and rewraps the text when the layout or the font hash
 * changed. It picks a string format from the text dock and the wrap setting. The cached rectangles
 * and the wrapped text persist between Draw calls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Jalvador.HMI.Controls.Rendering;

namespace Jalvador.HMI.Support
{
    public class ButtonContent
    {
        string _text;
        DockStyle _textDock;
        Padding _textMargins;
        Image _image;
        DockStyle _imageDock;
        bool _wrapText;
        Padding _imageMargins;

        /// <summary>
        /// Cleared by the setters and set again by CalculateLayout; the fields below hold the
        /// results cached while it stays true.
        /// </summary>
        bool _layoutValid;
        Rectangle _lastLayoutRect;
        Rectangle _imageSrc;
        Rectangle _imageDst;
        Rectangle _textRect;
        int _lastFontHash;
        string _wrappedText;

        public string Text
        {
            get { return _text; }
            set
            {
                // The &= keeps the flag false once it is cleared, so assigning an equal value
                // leaves a valid layout alone. Setting Text also resets the wrapped copy to the
                // raw text.
                _layoutValid &= (_text == value);
                _wrappedText = _text = value;
            }
        }

        public DockStyle TextDock
        {
            get { return _textDock; }
            set
            {
                _layoutValid &= (_textDock == value);
                _textDock = value;
            }
        }

        public Padding TextMargins
        {
            get { return _textMargins; }
            set
            {
                _layoutValid &= _textMargins.Equals(value);
                _textMargins = value;
            }
        }

        public Image Image
        {
            get { return _image; }
            set
            {
                // Images are compared by reference, so assigning a different image object forces a
                // relayout even when its size is the same.
                _layoutValid &= (_image == value);
                _image = value;
            }
        }

        public DockStyle ImageDock
        {
            get { return _imageDock; }
            set
            {
                _layoutValid &= (_imageDock == value);
                _imageDock = value;
            }
        }

        public bool WrapText
        {
            get { return _wrapText; }
            set
            {
                _layoutValid &= (_wrapText == value);
                _wrapText = value;
            }
        }

        public Padding ImageMargins
        {
            get { return _imageMargins; }
            set
            {
                _layoutValid &= (_imageMargins.Equals(value));
                _imageMargins = value;
            }
        }

        /// <summary>
        /// Returns true when the layout was recomputed and false when the cache was reused. For
        /// example, a rect of 0,0,100,40 with text margins of 4 on every side gives a text rect of
        /// 4,4,92,32 before the image band is removed.
        /// </summary>
        private bool CalculateLayout(Rectangle rect)
        {
            if (_layoutValid && rect.Equals(_lastLayoutRect))
                return false;

            _textRect = rect;
            _textRect.X += _textMargins.Left;
            _textRect.Y += _textMargins.Top;
            _textRect.Width -= _textMargins.Left + _textMargins.Right;
            _textRect.Height -= _textMargins.Top + _textMargins.Bottom;

            if (_image != null)
            {
                // The source rect's X and Y are never assigned, so it covers the whole image from
                // its origin. The destination takes the image's size in every case except Fill.
                _imageSrc.Width = _imageDst.Width = _image.Width;
                _imageSrc.Height = _imageDst.Height = _image.Height;

                switch (_imageDock)
                {
                    case DockStyle.Top:
                    {
                        // The image band is taken out of a text rect that already has its text
                        // margins applied. For example, a 16-pixel-high image with top and bottom
                        // margins of 2 moves the text down by 20 and shrinks its height by 20.
                        int patchDeltaY = _imageMargins.Top + _image.Height + _imageMargins.Bottom;
                        _textRect.Y += patchDeltaY;
                        _textRect.Height -= patchDeltaY;
                        _imageDst.Y = rect.Y + _imageMargins.Top;
                        // This centres the image horizontally. With a rect width of 100, an image
                        // width of 16 and a left margin of 0, X is 42.
                        _imageDst.X = rect.X + _imageMargins.Left + (rect.Width - _image.Width)/2;
                    }
                        break;
                    case DockStyle.Bottom:
                    {
                        _textRect.Height -= _imageMargins.Top + _image.Height + _imageMargins.Bottom;
                        // Only the text height shrinks here and its Y is unchanged. For a rect at
                        // Y 0 with height 40, a 16-pixel image and a bottom margin of 2, Y is
                        // 40-2-16-1=21.
                        _imageDst.Y = rect.Bottom - _imageMargins.Bottom - _image.Height - 1;
                        _imageDst.X = rect.X + _imageMargins.Left + (rect.Width - _image.Width)/2;
                    }
                        break;
                    case DockStyle.Right:
                    {
                        _textRect.Width -= _imageMargins.Left + _image.Width + _imageMargins.Right;
                        _imageDst.X = rect.Right - _imageMargins.Right - _image.Width - 1;
                        _imageDst.Y = rect.Y + _imageMargins.Top + (rect.Height - _image.Height)/2;
                    }
                        break;
                    case DockStyle.Left:
                    {
                        int patchDeltaX = _imageMargins.Left + _image.Width + _imageMargins.Right;
                        _textRect.X += patchDeltaX;
                        _textRect.Width -= patchDeltaX;
                        _imageDst.X = rect.X + _imageMargins.Left;
                        _imageDst.Y = rect.Y + _imageMargins.Top + (rect.Height - _image.Height)/2;
                    }
                        break;

                    case DockStyle.Fill:
                        // The destination becomes the whole rect rather than the image's size, and
                        // the text rect is not reduced, so the text shares the image's area.
                        _imageDst = rect;
                        break;
                    case DockStyle.None:
                        // The image is centred in the rect, its margins are ignored and the text
                        // rect keeps its full size.
                        _imageDst.X = rect.X + (rect.Width - _image.Width)/2;
                        _imageDst.Y = rect.Y + (rect.Height - _image.Height)/2;
                        break;
                }
            }
            // Storing the rect lets the next call with an equal rect, and with no setter change in
            // between, return false.
            _lastLayoutRect = rect;
            _layoutValid = true;
            return true;
        }

        public void Draw(Graphics g, Rectangle rect, SolidBrush brush, Font font)
        {
            bool layoutChanged = CalculateLayout(rect);
            Renderer.DrawImage(g, ref _imageDst, _image, ref _imageSrc, null, false);

            if (!String.IsNullOrEmpty(_text))
            {
                // The hash is compared with the one saved at the end of the last text draw, so a
                // font change triggers a rewrap even when the layout is cached.
                int fontHash = font.GetHashCode();
                bool resetCalc = layoutChanged || fontHash != _lastFontHash;
                // The text is wrapped to the text rect's width, and the rect is then shrunk to the
                // measured height. For example, with a height of 32 and a wrapped height of 14,
                // the default case adds 9 to Y and Bottom adds 18.
                if (resetCalc && _wrapText)
                {
                    float height;
                    _wrappedText = ButtonRenderer.WrapString(_text, g, font, _textRect.Width, out height);
                    switch (_textDock)
                    {
                        case DockStyle.Bottom:
                            _textRect.Y += (int) (_textRect.Height - height);
                            _textRect.Height = (int) height;
                            break;
                        // Top keeps the full height so the wrapped text starts at the top edge.
                        case DockStyle.Top:
                            break;
                        default:
                            _textRect.Y += (int) ((_textRect.Height - height)/2f);
                            _textRect.Height = (int) height;
                            break;
                    }
                }

                StringFormat format;
                // Every wrapped format used here is top-aligned because the vertical position was
                // already set by moving the rect. Bottom therefore falls to the top format.
                if (_wrapText)
                {
                    switch (_textDock)
                    {
                        case DockStyle.Left:
                            format = ButtonRenderer.s_stringFormatTopLeft;
                            break;
                        case DockStyle.Right:
                            format = ButtonRenderer.s_stringFormatTopRight;
                            break;
                        case DockStyle.Top:
                            format = ButtonRenderer.s_stringFormatTop;
                            break;
                        default:
                            format = ButtonRenderer.s_stringFormatTop;
                            break;
                    }
                    TextRenderHelper.DrawText(g, _wrappedText, font, brush, ref _textRect, format);
                }
                else
                {
                    // Unwrapped text uses the raw string and the whole text rect, and the format
                    // alone sets its alignment. Fill and None are centred.
                    switch (_textDock)
                    {
                        case DockStyle.Left:
                            format = ButtonRenderer.s_stringFormatLeft;
                            break;
                        case DockStyle.Right:
                            format = ButtonRenderer.s_stringFormatRight;
                            break;
                        case DockStyle.Top:
                            format = ButtonRenderer.s_stringFormatTop;
                            break;
                        case DockStyle.Bottom:
                            format = ButtonRenderer.s_stringFormatBottom;
                            break;
                        default:
                            format = ButtonRenderer.s_stringFormatCenter;
                            break;
                    }
                    TextRenderHelper.DrawText(g, _text, font, brush, ref _textRect, format);
                }
                // The hash is saved only when text is drawn, so a font change made while the text
                // is empty is still seen at the next draw that has text.
                _lastFontHash = fontHash;
            }
        }

        public bool IsEmpty
        {
            // True only when the text is null or empty and no image is set. Margins and dock
            // settings do not count.
            get { return String.IsNullOrEmpty(_text) && _image == null; }
        }
    }
}
