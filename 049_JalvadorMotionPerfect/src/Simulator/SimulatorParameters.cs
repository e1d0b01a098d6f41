using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Xml;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using System.IO.Pipes;
using System.IO;

namespace Jalvador.MotionPerfect.Simulator
{
	/// <summary>
	/// Data source for starting simulator process
	/// </summary>
	public class SimulatorParameters: IEnumerable<string>
	{
		/// <summary>
		/// Simulator XML tag name
		/// </summary>
		public const string KeySimulator= "simulator";
		/// <summary>
		/// Host name, if more than 1 simulators are to be run in the same machine
		/// </summary>
		public const string KeyHostName= "hostname";
		/// <summary>
		/// IP address of the controller
		/// </summary>
		public const string KeyIP= "ip_address";
		/// <summary>
		/// Path to the flash file where FPGA image of the MC is stored
		/// </summary>
		public const string KeyFlashPath = "flash_file";
		/// <summary>
		/// Path to the directory used as the SD card
		/// </summary>
		public const string KeySDCardPath = "sdcard_directory";
		/// <summary>
		/// MPE network port
		/// </summary>
		public const string KeyMPEPort = "mpe_port";
		/// <summary>
		/// Remote Interface port
		/// </summary>
		public const string KeyRemotePort = "remote_port";
		/// <summary>
		/// IEC communications port
		/// </summary>
		public const string KeyIECPort = "iec_port";
		/// <summary>
		/// HMI download port
		/// </summary>
		public const string KeyHMIPort = "hmi_port";
		/// <summary>
		/// Blocking text file loader port
		/// </summary>
		public const string KeyTextFileLoaderPort = "text_file_loader_port";
		/// <summary>
		/// Non-blocking text file loader port
		/// </summary>
		public const string KeyTextFileLoaderNPPort = "text_file_loader_np_port";
		/// <summary>
		/// Whether SD card is present. 0 = should be absent at simulator start, 1 = should be present
		/// </summary>
		public const string KeySDCardPresent = "sdvard_present";
		/// <summary>
		/// Scheduling type of the simulator
		/// </summary>
		public const string KeySchedulingType = "scheduling_type";
		/// <summary>
		/// Whether at startup the simulator should appear iconinc= 0 or 1
		/// </summary>
		public const string KeyIsIconinc = "iconic";
		/// <summary>
		/// Whether the simulator should start up maximized= 0 or 1
		/// </summary>
		public const string KeyIsMaximized = "maximized";
		/// <summary>
		/// Positions of the simulator main window, in rect format
		/// </summary>
		public const string KeyPosition = "position";
		/// <summary>
		/// Whether naggle to be set in the simulator
		/// </summary>
		public const string KeyNaggle = "naggle";

		/// <summary>
		/// Returns null when the root element is not "simulator". The name comparison is
		/// case-sensitive.
		/// </summary>
		public static SimulatorParameters FromXml(XmlDocument doc)
		{
			SimulatorParameters parameters = null;
			if (string.Compare(doc.DocumentElement.Name, KeySimulator) == 0)
			{
				SimulatorParameters p = new SimulatorParameters();
				p.ReadFromXml(doc.DocumentElement);
				parameters = p;
			}
			return parameters;
		}

		/// <summary>
		/// Known children are stored as typed values: ports as UInt16, flags as int, ip_address as
		/// IPAddress, position as Rect. An element that fails to parse is skipped and keeps any
		/// earlier value. Unknown elements are ignored, and a repeated element overwrites the
		/// earlier one.
		/// </summary>
		public void ReadFromXml(XmlElement xml)
		{
			foreach (XmlElement xe in xml.ChildNodes.OfType<XmlElement>())
			{
				try
				{
					switch (xe.Name)
					{
						case KeyHostName:
							this[KeyHostName] = xe.InnerText;
							break;
						case KeyIP:
							this[KeyIP] = IPAddress.Parse(xe.InnerText);
							break;
						case KeyFlashPath:
							this[KeyFlashPath] = xe.InnerText;
							break;
						case KeySDCardPath:
							this[KeySDCardPath] = xe.InnerText;
							break;
						case KeyMPEPort:
							// UInt16.Parse rejects negatives and values above 65535, so "70000" is
							// dropped.
							this[KeyMPEPort] = UInt16.Parse(xe.InnerText);
							break;
						case KeyRemotePort:
							this[KeyRemotePort] = UInt16.Parse(xe.InnerText);
							break;
						case KeyIECPort:
							this[KeyIECPort] = UInt16.Parse(xe.InnerText);
							break;
						case KeyHMIPort:
							this[KeyHMIPort] = UInt16.Parse(xe.InnerText);
							break;
						case KeyTextFileLoaderPort:
							this[KeyTextFileLoaderPort] = UInt16.Parse(xe.InnerText);
							break;
						case KeyTextFileLoaderNPPort:
							this[KeyTextFileLoaderNPPort] = UInt16.Parse(xe.InnerText);
							break;
						case KeySDCardPresent:
							this[KeySDCardPresent] = int.Parse(xe.InnerText);
							break;
						case KeySchedulingType:
							this[KeySchedulingType] = int.Parse(xe.InnerText);
							break;
						case KeyIsIconinc:
							this[KeyIsIconinc] = int.Parse(xe.InnerText);
							break;
						case KeyIsMaximized:
							this[KeyIsMaximized] = int.Parse(xe.InnerText);
							break;
						case KeyPosition:
							// Rect.Parse expects "x,y,width,height" in invariant form, for example
							// "10,20,800,600".
							this[KeyPosition] = Rect.Parse(xe.InnerText);
							break;
						case KeyNaggle:
							// An empty naggle element yields true.
							this[KeyNaggle] = ParseBoolean(xe.InnerText, true);
							break;
						default:
							continue;
					}
				}
				catch (Exception)
				{
					continue;
				}
			}
		}

		/// <summary>
		/// Integers are tried first: "0" gives false and "2" gives true. Then "true" or "false" in
		/// any case, then "ON" in any case. Anything else, such as "yes", gives false. Null or
		/// empty returns defaultValue.
		/// </summary>
		public static bool ParseBoolean(string value, bool defaultValue)
		{
			if (string.IsNullOrEmpty(value))
			{
				//No value given, use the default
				return defaultValue;
			}
			int numVal = 0;
			bool bVal = false;
			
			if (int.TryParse(value, out numVal))
			{
				return (numVal != 0);
			}
			if(bool.TryParse(value, out bVal))
			{
				return bVal;
			}

			if (string.Equals(value, "ON", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			return false;
		}


		Dictionary<string, object> _properties = new Dictionary<string, object>();

		/// <summary>
		/// The getter returns null for a missing or null key. The setter throws on a null key.
		/// </summary>
		public object this[string property]
		{
			get
			{
				try
				{
					return _properties[property];
				}
				catch (Exception)
				{ 
					return null;
				}
			}
			set
			{
				_properties[property] = value;
			}
		}

		#region IEnumerable<string> Members

		/// <summary>
		/// Enumerates keys only, and callers fetch values through the indexer. Changing the
		/// dictionary during enumeration throws.
		/// </summary>
		public IEnumerator<string> GetEnumerator()
		{
			return _properties.Keys.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _properties.Keys.GetEnumerator();
		}

		#endregion
	}
}
