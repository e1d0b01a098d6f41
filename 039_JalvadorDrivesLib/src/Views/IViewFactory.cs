using System.Windows;
using Jalvador.DrivesLib.Models;
using Jalvador.SharedLibrary.Modules.Views;

namespace Jalvador.DrivesLib.Views
{
	/// <summary>
	/// Represents an abstractory for visual objects that supports monitoting, configuration, tuning, 
	/// scope and data iexhange features for UDP and EtherCAT driver. 
	/// </summary>
	public interface IViewFactory
	{
		/// <summary>
		/// Builds the view for the drive component, shown inside the given host.
		/// </summary>
		UIElement CreateView(DriveComponent driveComponent, IDevicePageHostControl host);
		
		/// <summary>
		/// Resource key of the icon for the drive component.
		/// </summary>
		ResourceKey GetIcon(DriveComponent driveComponent);
	}
}
