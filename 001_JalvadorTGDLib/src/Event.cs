/*
 * An event member with no data beyond Member; the copy constructor lets Clone return a separate
 * copy.
 */
using Jalvador.BaseLib;
using Jalvador.TGDLib.Properties;

namespace Jalvador.TGDLib
{
[System.Diagnostics.DebuggerDisplay("{Name}")]
public class Event : Member
{
	public Event() : base()
	{
	}

	public Event(Event source) : base(source)
	{
	}

	public override object Clone()
	{
		return new Event(this);
	}
}
}
