/*
 * Looks up display text for drive alarms by number: the number is parsed from a DriveValue's
 * display value, cut to its low 16 bits for history alarms, and used to build resource keys that
 * are searched across the given ResourceManagers in order. When there are no managers, or none
 * yields a non-empty string, name and description fall back to the formatted number and resolution
 * falls back to an empty string. IsHistoryAlarm is shared state read by every lookup.
 */
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary.XSD;
using System.Collections.Generic;
using System.Resources;

namespace Jalvador.DrivesLib.Models
{
	public class AlarmResources : IDriveResources
	{
		/// <summary>
		/// Searched in insertion order; the first manager that returns a non-empty string wins.
		/// </summary>
		private List<ResourceManager> _resourceManagers = new List<ResourceManager>();
		private bool _hexDisplay = true;
		public AlarmResources(bool hexDisplay, params ResourceManager[] resourceManagers)
		{
			// most cases a driver will only have 1 resource file
			// u3 - alarm1, alarm2 ...
			// but for the iXM P015-20 has nearly 300 alarms and they have spread them into files.
			// so these all have to be handled
			if(resourceManagers.Length > 0)
				_resourceManagers.AddRange( resourceManagers );
			_hexDisplay = hexDisplay;
		}

		/// <summary>
		/// Read by GetAlarmNumber on every lookup, so set it for the alarm in hand before calling
		/// the Load methods.
		/// </summary>
		public bool IsHistoryAlarm { get; set; }

		public string GetFormatedAlarmNumber( int number )
		{
			if(_hexDisplay)
			{
				// For example 131 formats as "83" and becomes "A.83"; 5 becomes "A.05".
				string v = number.ToString("X2");
				return string.Format("A.{0}", v);
			}
			else
			{
				// Decimal form, so 131 stays "131".
				return number.ToString();
			}
		}
		public string LoadDriveValueName( DriveValue driveValue )
		{
			int number = GetAlarmNumber(driveValue);

			if(_resourceManagers.Count == 0)
				return GetFormatedAlarmNumber(number);

			string name = string.Format("StrAlarmNo_{0}_Name", number);
			foreach(var r in _resourceManagers)
			{
				// A manager that throws for this key is skipped so the next one can be tried.
				try
				{
					string ret = r.GetString(name);
					if(!string.IsNullOrEmpty(ret))
						return ret;
				}
				catch(System.Exception)
				{ }
			}
			return GetFormatedAlarmNumber(number);
		}
		public anyDescription_t LoadDriveValueDescription( DriveValue driveValue )
		{
			int number = GetAlarmNumber(driveValue);

			if(_resourceManagers.Count == 0)
			{
				return new anyDescription_t()
				{
					Item = string.Format(Localizable.StrNoDescriptionAvailableFor_0_, GetFormatedAlarmNumber(number))
				};
			}

			string desc = string.Format("StrAlarmNo_{0}_Description", number);
			foreach(var r in _resourceManagers)
			{
				try
				{
					string ret = r.GetString(desc);
					if(!string.IsNullOrEmpty(ret))
					{
						return new anyDescription_t()
						{
							Item = ret
						};
					}
				}
				catch (System.Exception)
				{ }
			}

			return new anyDescription_t()
			{
				Item = string.Format(Localizable.StrNoDescriptionAvailableFor_0_, GetFormatedAlarmNumber(number))
			};
		}
		public string AlarmResolutionOrDefault ( DriveValue driveValue )
		{
			int number = GetAlarmNumber(driveValue);

			if(_resourceManagers.Count == 0)
				return string.Empty;

			string res = string.Format("StrAlarmNo_{0}_Correction_Measures", number);
			foreach(var r in _resourceManagers)
			{
				try
				{
					string ret = r.GetString(res);
					if(!string.IsNullOrEmpty(ret))
						return ret;
				}
				catch(System.Exception)
				{ }
			}
			return string.Empty;
		}
		public string GroupName (int group)
		{
			return string.Format(Localizable.StrAlarmGroup_0_, group);
		}

		public IEnumerable<System.Resources.ResourceManager> Resources => _resourceManagers;		

		private int GetAlarmNumber( DriveValue driveValue )
		{
			int parsedValue = int.Parse(driveValue.Value.Formatter.ParseValue(driveValue.Value.DisplayValue));
			if(IsHistoryAlarm)
			{
				// Keeps only the low 16 bits, so 0x00020083 gives 0x83 and the upper word is
				// dropped.
				parsedValue &= 0xFFFF;
			}
			return parsedValue;
		}
	}
}
