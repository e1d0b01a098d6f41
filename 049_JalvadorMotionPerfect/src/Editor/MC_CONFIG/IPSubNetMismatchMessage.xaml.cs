using System.Net;
using System.Windows.Controls;
using LocalResources = Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect.Editor.MC_CONFIG
{
	/// <summary>
	/// This panel shows what a value change would result in based on an IP address / Gateway mismatch
	/// </summary>
	public partial class IPSubNetMismatchMessage : UserControl
	{
		/// <summary>
		/// Both addresses must be non-null because ToString is called on them. fileName is used
		/// only when the gateway comes from the file named by fileName.
		/// </summary>
		public IPSubNetMismatchMessage(string fileName, bool gatewayInMC_CONFIG, IPAddress ipIP, IPAddress ipGateway)
		{
			InitializeComponent();
			// The closing advice points to the file when the gateway is set there, and otherwise
			// to the controller's IP settings.
			__Epilogue.Text = gatewayInMC_CONFIG ? string.Format(LocalResources.StringTable.StrAdjustTheValueByEitingX, fileName) : LocalResources.StringTable.StrAdjustTheValueByEitingControllerIPSettings;
			__IP.Text = ipIP.ToString();
			__Gateway.Text = ipGateway.ToString();
		}
	}
}
