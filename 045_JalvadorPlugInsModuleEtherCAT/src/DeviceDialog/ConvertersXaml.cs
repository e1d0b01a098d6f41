/*
 * Two WPF multi-value converters turn a port index and an EtherCATDevice into link information for
 * ports P0 to P3. One gives a display string and the other gives a bool. Both expect the index as
 * the first binding value, in any type whose ToString parses as an int, and the device as the
 * second value. A missing, empty or non-numeric index returns Binding.DoNothing, so the target
 * keeps its current value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT.DeviceDialog
{
	/// <summary>
	/// Example: the values "2" and a device whose P2 is open give "Port 2: " followed by the
	/// localized link-detected text, and a null device gives the no-link text. An index such as 7
	/// or -1 falls through to "Unit:".
	/// </summary>
	public class PortConverter : Singleton<PortConverter>, IMultiValueConverter
	{
		public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null || value.Length < 2)
			{
				return Binding.DoNothing;
			}

			string portvalue = (value[0] != null) ? value[0].ToString() : string.Empty;

			if (string.IsNullOrEmpty(portvalue))
			{
				return Binding.DoNothing;
			}

			int portNumber = -1;

			if (!int.TryParse(portvalue, out portNumber))
			{
				return Binding.DoNothing;
			}

			EtherCATDevice device = value[1] as EtherCATDevice;

			// Create array of ports available. Based on it select one port to format value.
			EtherCATDevice.Port[] ports = new EtherCATDevice.Port[] { EtherCATDevice.Port.P0, EtherCATDevice.Port.P1, EtherCATDevice.Port.P2, EtherCATDevice.Port.P3 };

			if (portNumber >= 0 && portNumber < ports.Length)
			{
				return string.Format("Port {0}: {1}", portNumber, device != null && device.IsPortOpen(ports[portNumber]) ? Properties.Localizable.StrLinkDetected : Properties.Localizable.StrNoLink);
			}

			return "Unit:";
		}

		public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}

	/// <summary>
	/// Returns true only when the device is non-null and the indexed port is open. An index outside
	/// 0 to 3 returns true, not false.
	/// </summary>
	public class IsPortOpenConverter : Singleton<IsPortOpenConverter>, IMultiValueConverter
	{
		public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null || value.Length < 2)
			{
				return Binding.DoNothing;
			}

			string portvalue = (value[0] != null) ? value[0].ToString() : string.Empty;

			if (string.IsNullOrEmpty(portvalue))
			{
				return Binding.DoNothing;
			}

			int portNumber = -1;

			if (!int.TryParse(portvalue, out portNumber))
			{
				return Binding.DoNothing;
			}

			EtherCATDevice device = value[1] as EtherCATDevice;

			// Create array of ports available. Based on it select one port to format value.
			EtherCATDevice.Port[] ports = new EtherCATDevice.Port[] { EtherCATDevice.Port.P0, EtherCATDevice.Port.P1, EtherCATDevice.Port.P2, EtherCATDevice.Port.P3 };

			if (portNumber >= 0 && portNumber < ports.Length)
			{
				return device != null && device.IsPortOpen(ports[portNumber]);
			}

			return true;
		}

		public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}
}
