/*
 * Event data for layout events, holding no values beyond EventArgs.
 */
using System;
namespace System.Windows.Forms
{
	public class LayoutEventArgs : EventArgs {
		public LayoutEventArgs() {}
	}
}
