/*
 * Event data carrying one string that handlers can also replace.
 */
using System;
namespace Jalvador.BaseLib
{
	public class StringEventArgs : EventArgs
	{
		public StringEventArgs(string value)
		{
			Value = value;
		}

		public string Value { get; set; }
	}
}
