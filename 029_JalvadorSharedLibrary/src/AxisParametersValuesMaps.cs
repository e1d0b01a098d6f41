/*
 * Builds, once at type initialization, a table from parameter name to a map of numeric value to
 * display text. MTYPE, NTYPE and the two ATYPE maps come from resource entries with key prefixes.
 * The ATYPE maps are topped up from the axis list in XSD.axisDataHelper.
 */
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.SharedLibrary
{
    public static class AxisParametersValuesMaps
    {
        public static Dictionary<string, Dictionary<double, string>> AxisParamValueMaps;
        static AxisParametersValuesMaps()
        {
            AxisParamValueMaps = new Dictionary<string, Dictionary<double, string>>();
            // Any exception is swallowed. Entries added before the failure remain; for example, if
            // the ATYPE load throws, MTYPE and NTYPE are still present.
            try
            {
                // Both names point to one dictionary instance, so changing one changes the other.
                AxisParamValueMaps["MTYPE"] = AxisParamValueMaps["NTYPE"] =
                    ResourceMapExtensions.LoadDoubleToStringMap(Properties.AxisInfo.ResourceManager, "MTYPE_");
                LoadATYPEValuesMap();
            }
            catch
            {
            }
        }
        private static void LoadATYPEValuesMap()
        {
            var axesData = XSD.axisDataHelper.Axes;
            // Without axis data, the ATYPE and ATYPE_description keys are never added.
            if (axesData != null && axesData.Axis != null)
            {
                var str = ResourceMapExtensions.LoadDoubleToStringMap(Properties.AxisInfo.ResourceManager, "ATYPE_s_");
                var di = ResourceMapExtensions.LoadDoubleToStringMap(Properties.AxisInfo.ResourceManager, "ATYPE_d_");
                foreach (var a in axesData.Axis)
                {
                    var id = (double)a.ID;

                    // Resource entries take priority; axis data fills only the ids they lack.
                    if (!str.ContainsKey(id))
                        str[id] = a.ShortDescription;
                    if (!di.ContainsKey(id))
                        di[id] = a.Description;
                }

                // Keys are copied to an array so the loop can rewrite values while iterating. Only
                // the description map gains the id suffix; for example, id 3 with "Linear" becomes
                // "Linear (3)".
                foreach (var k in di.Keys.ToArray())
                {
                    di[k] = string.Format("{0} ({1})", di[k], k);
                }

                AxisParamValueMaps["ATYPE"] = str;
                AxisParamValueMaps["ATYPE_description"] = di;
            }
        }
    }
}
