/*
 * Loads Axes.xml from the XML data folder once, in the static constructor, passing a schema
 * resource name along, and offers the result and a lookup by axis ID.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;

namespace Jalvador.SharedLibrary.XSD {
    public static class axisDataHelper {

        private static Axes_t _axes;

        static axisDataHelper() {
            
            ParameterRepository.DeserializeFromXMLFile(Path.Combine(ParameterRepository.FullXMLDataFolder,"AxisData\\Axes.xml"),
                                                       "Jalvador.SharedLibrary.XMLData.AxisData.AxisData.xsd",
                                                       out _axes);

        }

        public static Axes_t Axes => _axes;

        public static Axes_t.Axis_t GetAxis(Int32 id) {

            // Returns the first axis with a matching ID, or null when none matches.
            return _axes.Axis.Where(a => a.ID == id).FirstOrDefault();
        }


    }
}
