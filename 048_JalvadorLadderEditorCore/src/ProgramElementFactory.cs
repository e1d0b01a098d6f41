/*
 * Builds a program element from a type name: "NETWORK" gives a new Network, and any other name
 * gives null.
 */
using Jalvador.LadderEditorCore.Models;

namespace Jalvador.LadderEditorCore
{
	public static class ProgramElementFactory
	{
		#region ProgramElement Manipulation
		public static ProgramElement CreateElement(string elementType, Program program)
		{
			if (elementType == "NETWORK")
			{
				return new Network(program, 0);
			}
			return null;
		}
		#endregion	// ProgramElement Manipulation
	}
}
