/*
 * Serializable value that pairs an MPColor with a double offset.
 */
using System;

namespace Jalvador.SharedCode
{
	[Serializable]
	public struct MPGradientStop
	{
		public MPColor color;
		public double offset;
	}
}
