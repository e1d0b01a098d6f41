/*
 * A named list of objects, which BuildContextMenuItems returns for the spy list.
 */
namespace Jalvador.PlugIns.IEC61131_3.Views
{
	using System.Collections.Generic;

	public class ControlCommandContainer : List<object>
	{
		public string Name { get; set; }
	}
}
