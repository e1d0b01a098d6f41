/*
 * Builds lookup tables from a ResourceManager. It keeps resource entries whose trimmed key starts
 * with a prefix, parses the remainder of the key into a value, and maps that value to the
 * resource's string. Two wrappers supply integer parsers for int and double keys.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace Jalvador.SharedLibrary
{
    public static class ResourceMapExtensions
    {
        public delegate bool ExtractValueDelegate<T>(string sValue, out T tValue);

        public static Dictionary<T, string> LoadValueToStringMap<T>(this ResourceManager resMan, string prefix, ExtractValueDelegate<T> evd)
		{
			Dictionary<T, string> result = new Dictionary<T, string>();
			// Reads resources for the current UI culture and allows fallback to parent cultures.
			ResourceSet resSet = resMan.GetResourceSet(CultureInfo.CurrentUICulture, true, true);
			foreach (System.Collections.DictionaryEntry kvp in resSet)
			{
				string sKey = kvp.Key as string;
				object oValue = kvp.Value;
				if (!string.IsNullOrEmpty(sKey))
				{
					sKey = sKey.Trim();
					if (sKey.StartsWith(prefix))
					{
						sKey = sKey.Substring(prefix.Length);
						// Keys whose suffix the delegate rejects are skipped. With prefix "Mode_",
						// the keys "Mode_1" and "Mode_01" both parse to 1, so whichever is
						// enumerated later overwrites the other.
						if (evd(sKey, out T value))
						{
							// A resource value that is not a string is stored as null.
							result[value] = kvp.Value as string;
						}
					}
				}
			}
			return result;
		}

        public static Dictionary<double, string> LoadDoubleToStringMap(this ResourceManager resMan, string prefix)
        {
            return LoadValueToStringMap<double>(resMan, prefix, (string key, out double dValue) =>
            {
                // Only whole numbers are accepted, so a suffix like "2.5" is skipped rather than
                // becoming 2.5.
                if (int.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out int iValue))
                {
                    dValue = iValue;
                    return true;
                }
                else
                {
                    dValue = double.NaN;
                    return false;
                }
            });
        }
        
        public static Dictionary<int, string> LoadIntToStringMap(this ResourceManager resMan, string prefix)
        {
            return LoadValueToStringMap<int>(resMan, prefix, (string key, out int iValue) =>
            {
                return int.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue);
            });
        }
    }
}
