using System;

namespace Jalvador.CommunicationsLibrary
{
	internal static class Constants
	{
		/// <summary>
		/// What IndexOf returns when nothing is found.
		/// </summary>
		public const int NotFound = -1;
	}
}
