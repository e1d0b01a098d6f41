/*
 * Status view for a device tool. It binds to the tool as its data context and forwards status
 * updates to the tool, reporting success on every call.
 */
using System.Windows.Controls;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.PlugIns.JalraZo
{
	public partial class MSBusDeviceControl_Status : UserControl
	{
		MSBusDeviceControl.MyTool _tool;

		#region Construction

		internal MSBusDeviceControl_Status(MSBusDeviceControl.MyTool tool)
		{
			this.DataContext = _tool = tool;

			InitializeComponent();
		}

		#endregion

		#region Methods

		public bool UpdateStatus(ICommunicationsContext context, bool fullUpdate)
		{
			_tool.UpdateStatus(context, fullUpdate);
			return true;
		}

		public void UpdateValuesVisibility()
		{
		}

		#endregion
	}
}
