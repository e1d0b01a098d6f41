/*
 * Fixed BAS indentation settings: auto-tab and whitespace formatting on, 80-character lines, tab
 * width 4, code starting at column 0; Dispose does nothing.
 */
using System;

namespace Jalvador.SharedLibrary
{
	public class IndentationStrategySettings_BAS_base : IIndentationStrategySettings, IDisposable
	{
		public bool AutoTabOnEnter => true;
		public bool AutoFormatWhiteSpaces => true;
		public bool AutoIndentWholeScope => false;
		public int MaxCharsPerLine => 80;
		public int TabWidth => 4;
		public int CodeStartColumn => 0;

		public void Dispose()
		{ }
	}
}
