/*
 * Holds a diagnostics configuration as arrays of sections and functions for XML serialization.
 */
using System.Xml.Serialization;

namespace Jalvador.PlugIns.ModuleEtherCAT.XML
{
    public class diagnostics_config
    {
        public section[] sections
        {
            get;
            set;
        }
        public function[] functions
        {
            get;
            set;
        }

    }
}
