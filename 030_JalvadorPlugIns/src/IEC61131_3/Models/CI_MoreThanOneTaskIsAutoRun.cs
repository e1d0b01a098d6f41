/*
 * Marks a task that has the autorun flag while another task also has it. The issue can be skipped
 * and produces no build entry, and resolving it turns autorun off on this task.
 */
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
	/// <summary>
	/// 	Notifies about more than 1 tasks having the autorun flag enabled.
	/// </summary>
	public class CI_MoreThanOneTaskIsAutoRun : CompatibilityIssue
	{
		public CI_MoreThanOneTaskIsAutoRun(IController controller, ContainerTask task)
		{
			_task = task;
			_controller = controller;
		}

		public override bool CanBeOmitted
		{
			get { return true; }
		}

		public override string Description
		{
			get { return Localizable.StrHasMoreThanOneProgramWhichIsAutorun; }
		}

		public override string ResolveAction
		{
			get { return Localizable.StrDisableAutorunOnThisTask_; }
		}

		public override BuildEntry CreateBuildEntry(IECContainer project)
		{
			return null;
		}

		public override void Resolve()
		{
			_task.IsAutorun = false;
			// The controller's autorun setting for this task is cleared only once the task itself
			// reports autorun as off.
			if (!_task.IsAutorun)
			{
				_controller.ClearAutorun(_task);
			}
		}

		private ContainerTask _task;
		private IController _controller;
	}
}
