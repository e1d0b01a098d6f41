/*
 * Carries a load progress percentage and a message; both are set only by the constructor.
 */
using System;

using Jalvador.BaseLib;
using Jalvador.TGDLib.Properties;

namespace Jalvador.TGDLib
{
public class TGTLoadEventArgs : EventArgs
{
	public TGTLoadEventArgs(double percentage, String message)
	{
		Percentage = percentage;
		Message = message;
	}

	public double Percentage { get; private set; }

	public String Message { get; private set; }
}
}
