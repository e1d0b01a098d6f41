/*
 * Holds the six editable attributes of a System.Drawing font (family name, size, bold, italic,
 * underline, strikeout) as bindable properties and turns them back into a Font on demand. Each
 * setter that changes a value raises PropertyChanged for that property and then Modified, so both
 * bindings and an owning editor learn of the edit. One constructor copies a font through the
 * setters; the other also stores a FontCollection and writes the fields directly. That collection
 * is what Font searches for a family and what Names lists. IsSameFont lets a caller check whether
 * the current values still match a given font.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    public class FontPresenter : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Raised after PropertyChanged whenever one of the six font properties takes a new value;
        /// assigning the current value raises nothing.
        /// </summary>
        public event EventHandler Modified;

        private void FireModified()
        {
            Modified?.Invoke(this, EventArgs.Empty);
        }

        private string _name;

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    NotifyPropertyChanged(nameof(Name));
                    FireModified();
                }
            }
        }

        private float _size;

        public float Size
        {
            get { return _size; }
            set
            {
                // Size uses exact float comparison, so going from 12.0f to 12.0001f counts as a
                // change and fires both notifications.
                if (_size != value)
                {
                    _size = value;
                    NotifyPropertyChanged(nameof(Size));
                    FireModified();
                }
            }
        }

        private bool _isBold;

        public bool IsBold
        {
            get { return _isBold; }
            set
            {
                if (_isBold != value)
                {
                    _isBold = value;
                    NotifyPropertyChanged(nameof(IsBold));
                    FireModified();
                }
            }
        }

        private bool _isItalic;

        public bool IsItalic
        {
            get { return _isItalic; }
            set
            {
                if (_isItalic != value)
                {
                    _isItalic = value;
                    NotifyPropertyChanged(nameof(IsItalic));
                    FireModified();
                }
            }
        }

        private bool _isUnderline;

        public bool IsUnderline
        {
            get { return _isUnderline; }
            set
            {
                if (_isUnderline != value)
                {
                    _isUnderline = value;
                    NotifyPropertyChanged(nameof(IsUnderline));
                    FireModified();
                }
            }
        }

        private bool _isStrikeout;

        public bool IsStrikeout
        {
            get { return _isStrikeout; }
            set
            {
                if (_isStrikeout != value)
                {
                    _isStrikeout = value;
                    NotifyPropertyChanged(nameof(IsStrikeout));
                    FireModified();
                }
            }
        }

        /// <summary>
        /// Assigning through the setters raises notifications, but no Modified handler can be
        /// attached before the constructor returns; a null font leaves Name null and Size 0.
        /// </summary>
        public FontPresenter(System.Drawing.Font font)
        {
            if (font != null)
            {
                Name = font.Name;
                Size = font.Size;
                IsBold = font.Bold;
                IsItalic = font.Italic;
                IsUnderline = font.Underline;
                IsStrikeout = font.Strikeout;
            }
        }

        /// <summary>
        /// Requires a non-null font; Size is compared exactly, so a font of 12 matches a stored 12
        /// while 12.5 against 12 does not.
        /// </summary>
        public bool IsSameFont(System.Drawing.Font font)
        {
            return font.Name == this.Name &&
                   font.Size == this.Size &&
                   font.Bold == this.IsBold &&
                   font.Italic == this.IsItalic &&
                   font.Underline == this.IsUnderline &&
                   font.Strikeout == this.IsStrikeout;
        }

        public System.Drawing.Font Font
        {
            get
            {
                // Flags accumulate with OR: bold plus underline gives Bold|Underline, while all
                // four false leave Regular.
                System.Drawing.FontStyle style = FontStyle.Regular;

                if (IsBold)
                    style |= FontStyle.Bold;

                if (IsItalic)
                    style |= FontStyle.Italic;

                if (IsUnderline)
                    style |= FontStyle.Underline;

                if (IsStrikeout)
                    style |= FontStyle.Strikeout;

                // The font collection is used to create the font family.
                FontFamily fontFamily = _fontCollection?.Families.FirstOrDefault(x => x.Name == Name);
                // A null family, because there is no collection or no exact name match, falls back
                // to creating the font by name; both paths treat Size as pixels and return a new
                // Font on each call, which the caller owns.
                if (fontFamily != null)
                {
                    return new System.Drawing.Font(fontFamily, Size, style, System.Drawing.GraphicsUnit.Pixel);
                }
                else
                {
                    return new System.Drawing.Font(Name, Size, style, System.Drawing.GraphicsUnit.Pixel);
                }
            }
        }

        public IEnumerable<string> Names
        {
            // Lists the family names of the collection passed to the second constructor.
            get { return _fontCollection.Families.Select(family => family.Name); }
        }

        private FontCollection _fontCollection;

        public FontPresenter(System.Drawing.Font font, System.Drawing.Text.FontCollection fontCollection)
        {
            if (fontCollection == null)
                throw new ArgumentNullException("fontCollection");

            _fontCollection = fontCollection;

            // The fields are written directly, so construction raises neither PropertyChanged nor
            // Modified; a null font leaves the defaults.
            if (font != null)
            {
                _name = font.Name;
                _size = font.Size;
                _isBold = font.Bold;
                _isItalic = font.Italic;
                _isUnderline = font.Underline;
                _isStrikeout = font.Strikeout;
            }
        }

    }
}
