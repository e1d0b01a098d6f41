/*
 * Keeps an indexed list of fonts for key rendering and builds each Font lazily from a string key.
 * Slot 0 holds the default font and slot 1 its alt-text variant, both filled by SetDefaultFont.
 * AddFont registers further keys and returns their index, and the indexer creates each Font on
 * first use through FontCache and caches it. A key containing ':' is parsed as a full font spec,
 * while a bare name is sized from the pixel-size hint, so changing the hint drops only bare-name
 * fonts. Clear drops every cached Font, and all of them are rebuilt from their keys on next
 * access.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

using Jalvador.HMI.Support;

namespace Jalvador.HMI.Controls.Rendering {
	internal class FontStore {	
        private const float AltTextFontScale    = 0.75f;
        private const float AltTextMinFontSize  = 8.0f;

        /// <summary>
        /// One-entry cache for AddFont, so asking for the same key again skips the list search.
        /// </summary>
        private string _lastFont;
        private int _lastFontIndex;
		private List<string> _keys = new List<string>(4);
		private List<float> _scales = new List<float>(4);
		private List<Font> _fonts = new List<Font>(4);
        /// <summary>
        /// Negative means unset, and the indexer then uses 8.25 for bare names.
        /// </summary>
        private float _fontPixelSizeHint = -1.0f;

		/// <summary>
		/// Reserves slots 0 and 1, so newly added keys start at index 2 and existing indices never
		/// move.
		/// </summary>
		public FontStore() {
			_fonts.Add(null);
			_keys.Add(String.Empty);
			_scales.Add(1.0f);

			_fonts.Add(null);
			_keys.Add(String.Empty);
			_scales.Add(1.0f);
            
            _lastFont = _keys[0];
            _lastFontIndex = 0;
		}

        public void SetFontPixelSizeHint(float fontPixelSizeHint) {
            if (_fontPixelSizeHint != fontPixelSizeHint) {
                _fontPixelSizeHint = fontPixelSizeHint;

                // Keys with ':' carry their own size, so only bare names depend on the hint.
                for (int i = 0; i < _keys.Count; i++) {
                    if (_keys[i].IndexOf(':') < 0) {
                        _fonts[i] = null;
                    }
                }
            }
        }

        private Font GenerateScaledFont(Font source, float scale, float minSize) {
            float sz = FontCache.GetFontPixelSize(source) * scale;
            if (sz < minSize) {
                sz = minSize;
            }
            return FontCache.GetFont(source.Name, sz, source.Style, false);
        }

        public void SetDefaultFont(Font defaultFont, Font defaultAltFont) {

            if (defaultFont == null) {
                throw new ArgumentNullException("defaultFont");
            }            

            this.SetFontPixelSizeHint(FontCache.GetFontPixelSize(defaultFont));
            _fonts[0] = defaultFont;
            _scales[0] = 1.0f;
            _keys[0] = _fonts[0].Name;            
            
            _fonts[1] = (defaultAltFont == null) ? GenerateScaledFont(defaultFont, AltTextFontScale, AltTextMinFontSize) : defaultAltFont;
            // Ratio of the alt size to the default size; a 12 px default with a 9 px alt gives
            // 0.75. This ratio is used when slot 1 is rebuilt from its name after Clear or a hint
            // change.
            _scales[1] = (defaultAltFont == null) ? AltTextFontScale : FontCache.GetFontPixelSize(defaultAltFont) / FontCache.GetFontPixelSize(defaultFont);
            _keys[1] = _fonts[1].Name;

            this.SetFontPixelSizeHint(FontCache.GetFontPixelSize(defaultFont));
		}

        /// <summary>
        /// Add a font 
        /// </summary>
        /// <param name="font">name of font to get added. if the name of a font is followed by ":[font_size]:[font_style]"
        /// then the font is considered to be a parsable one</param>
        /// <returns>index of the font added or on a failure the first (index=0) default font.</returns>
        public int AddFont(string font) {

            if (String.IsNullOrEmpty(font)) {
                return 0;
            }

            if (font == _lastFont) {
                return _lastFontIndex;
            }

            // Exact, case-sensitive match; a key equal to the default font's name returns 0.
            int index = _keys.IndexOf(font);

            if (index < 0) {
                _keys.Add(font);
                _fonts.Add(null);
                _scales.Add(1.0f);
                index = _fonts.Count - 1;
            }

            _lastFont = font;
            _lastFontIndex = index;
            return index;
		}

		public void Clear() {
			for (int i = 0; i < _fonts.Count; i++) {
				_fonts[i] = null;
			}
		}

		public Font this [int index] {
			get {
				Font retVal = _fonts[index];
				
				if (retVal == null) {

                    string key = _keys[index];
                    float scale = _scales[index];

                    string fontName;
                    float modFontSize;
                    FontStyle fontStyle;

                    if (key.IndexOf(':') >= 0) { 
                        // An unparsable spec falls back to font 0 and is not cached, so it is
                        // parsed again on each access.
                        if (!Serializers.TryParseFont(key, ':', out fontName, out modFontSize, out fontStyle)) {
					        return _fonts[0];
				        }
                    }
                    else {
                        fontName = key;
                        // With hint 12 and scale 0.75 the size is 9; with hint 8 it is 6, raised
                        // to the 8.0 minimum.
                        modFontSize = (_fontPixelSizeHint < 0) ? 8.25f : _fontPixelSizeHint;
                        if (scale != 1.0f) {
                            float scaled = modFontSize * scale;
                            if (scaled < AltTextMinFontSize) {
                                scaled = AltTextMinFontSize;
                            }
                            modFontSize = scaled;
                        }
                        fontStyle = FontStyle.Regular;
                    } 

                    retVal = FontCache.GetFont(fontName, modFontSize, fontStyle, false);
					_fonts[index] = retVal;
				}

				return retVal;
			}
		}
	}
}
