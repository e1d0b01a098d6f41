using System;

namespace Jalvador.CommunicationsLibrary
{
	/// <summary>
	/// Characters of the MPE channel mode: ESC followed by '0', '5' .. '9' (or '/' for channel -1)
	/// switches channel; a doubled ESC carries a literal ESC.
	/// </summary>
	internal static class Protocol
	{
		public const char MPE_ESCAPE_CHAR = (char)0x1B;
		public const char MPE_ESCAPE_CHAR_0 = '0';
		public const char MPE_ESCAPE_CHAR_5 = '5';
		public const char MPE_ESCAPE_CHAR_9 = '9';

		public const char CR = '\r';
		public const char LF = '\n';
	}
}
