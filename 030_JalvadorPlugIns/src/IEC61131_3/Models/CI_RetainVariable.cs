/*
 * Reports a group of variables that should move into its container's task variables. The issue can
 * be skipped, gives no build entry, and resolving it moves the whole group.
 */
using System.Linq;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
	public class CI_RetainVariable : CompatibilityIssue
	{
		private readonly IECObjectGroup _group;

		public CI_RetainVariable(IECObjectGroup group)
		{
			_group = group;
		}

		public override bool CanBeOmitted
		{
			get { return true; }
		}

		public override string Description
		{
			get { return string.Format(Localizable.CI_MoveRetainVariableToTask_Description, _group.Container.DisplayName); }
		}

		public override string ResolveAction
		{
			get { return Localizable.CI_MoveRetainVariableToTask_Action; }
		}

		public override BuildEntry CreateBuildEntry(IECContainer project)
		{
			return null;
		}

		public override void Resolve()
		{
			// When the container has no task variables group, resolving changes nothing.
			IECObjectGroup taskVariables = _group.Container.TaskVariables;
			//First, we have to obtain the Task Variables
			if (taskVariables != null)
			{
				//Let's move every variable to the taskVariables
				foreach (var item in _group.Variables.ToList())
				{
					// Each variable is appended at the end of the task variables group. The loop
					// walks a copy of the source list, so moving items cannot disturb the
					// enumeration.
					taskVariables.MoveVariable(item, taskVariables.Variables.Count());
				}
			}
		}
	}
}
