/*
 * Delegate for events that report a parameter change.
 */
namespace Jalvador.DrivesLib.Models
{
	public delegate  void ParameterChangedEventHandler(object sender, ParameterChangedEventArgs e);
}
