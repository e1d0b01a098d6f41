/*
 * Diagram view model for an MS-Bus module control. It hands the base a factory that creates the
 * view and keeps the control, rejecting null.
 */
using System;
using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.MS_BUS;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.JalraZo
{
	class MSBusDiagramViewModel : DiagramViewModel<MSBusDiagramView>
	{
		public MSBusModuleControl ModuleControl { get; }

		#region Construction

		public MSBusDiagramViewModel(MSBusModuleControl moduleControl)
			: base(moduleControl, () => new MSBusDiagramView())
		{
			ModuleControl = moduleControl ?? throw new ArgumentNullException(nameof(moduleControl));
		}

		/// <summary>
		/// A fixed list of two bus states, shared by all instances: pre-operational first, then
		/// operational.
		/// </summary>
		public static IEnumerable<State_e> States { get; } = new[] { State_e.PRE_OPERATIONAL, State_e.OPERATIONAL };

		#endregion
	}
}
