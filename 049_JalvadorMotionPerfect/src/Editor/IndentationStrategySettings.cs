/*
 * Supplies indentation settings to the editor. MaxCharsPerLine is fixed at construction. Every
 * other value is read from SharedLib_SettingsProxy.Default on each access, so later changes to the
 * shared settings show through. Dispose does nothing.
 */
using System;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor
{
	public class IndentationStrategySettings : IIndentationStrategySettings, IDisposable
	{
		public IndentationStrategySettings(int maxCharsPerLine)
		{

			MaxCharsPerLine = maxCharsPerLine;
		}

		public bool AutoTabOnEnter => SharedLib_SettingsProxy.Default.AutoTabOnEnter;

		public bool AutoIndentWholeScope => SharedLib_SettingsProxy.Default.AutoIndentWholeScope;

		public bool AutoFormatWhiteSpaces => SharedLib_SettingsProxy.Default.AutoFormatWhiteSpaces;

		public int MaxCharsPerLine { get; }

		public int TabWidth => SharedLib_SettingsProxy.Default.TabWidth;

		public int CodeStartColumn => SharedLib_SettingsProxy.Default.CodeStartColumn;

		public void Dispose()
		{
		}
	}
}
