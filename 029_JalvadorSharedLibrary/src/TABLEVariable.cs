/*
 * Process variable that reads one controller TABLE entry. The base class is given the "TABLE({0})"
 * format, and this class supplies the address limit and the single-entry read.
 */
using System;
using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.LOOKUP;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.SharedLibrary
{
	public class TABLEVariable : TVVariableBase
	{
		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		public TABLEVariable(IController controller, IRunningProcess process, ArrayIndexProvider arrayIndexProvider, IList<TVVariableBase> owner) : base(controller, process, arrayIndexProvider, owner, "TABLE({0})")
		{
		}
		#endregion

		#region Overrides
		/// <summary>
		/// The upper address bound comes from the controller's maximum table entry count in its
		/// static memory data.
		/// </summary>
		protected override uint MaxAddress => Controller.StaticData.Memory.MaxTableEntries;

		/// <summary>
		/// Reads one entry into a one-element nullable buffer. A null entry becomes 0 through
		/// GetValueOrDefault. If the read fails, value stays 0 and the method returns false.
		/// </summary>
		protected override bool ExecuteGet(CommandQueue commandQueue, int address, out double value, ICommunicationsContext context)
		{
			double?[] tableValue = new double?[1];
			value = 0;
			if (CommunicationsLibrary.TABLE.ExecuteGet(commandQueue, new CommunicationsLibrary.TABLE.RangeGet_t(address, 1, 1, -1), tableValue, context))
			{
				value = tableValue[0].GetValueOrDefault();
				return true;
			}
			return false;
		}
		#endregion
	}
}
