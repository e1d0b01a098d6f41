#region Using Directives

using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using Jalvador.EtherCATLib.ENI;
using Jalvador.EtherCATLib.Interfaces;
using Jalvador.SharedLibrary;

#endregion Using Directives

namespace Jalvador.EtherCATLib
{
    /// <summary>
    /// Provides support for reading ENI configuration files.
    /// </summary>
    public static class EniFileLoader
    {
        /// <summary>
        /// Kept once so every load resolves the generated ENI types from this library's own
        /// assembly.
        /// </summary>
        private static Assembly s_ThisAssembly = typeof(EniFileLoader).Assembly;

        /// <summary>
        /// Loads the specified infox from a string containing the XML.
        /// </summary>
        /// <param name="xml">The xml to load.</param>
        /// <returns></returns>
        public static EtherCATConfig Load(string xml)
        {
            EtherCATConfig retVal = null;

            // The input is XML text rather than a path; both readers are disposed before the
            // result is returned.
            using (StringReader sr = new StringReader(xml))
            {
                using (XmlReader xr = XmlReader.Create(sr))
                {
                    // No extra type list is passed; the result stays null if the repository call
                    // does not set it.
                    ParameterRepository.DeserializeFromXMLReader(xr, out retVal);
                    return retVal;
                }
            }
        }

        /// <summary>
        /// Saves the specified ENI data.
        /// </summary>
        /// <param name="eni">The ENI data.</param>
        /// <returns></returns>
        public static string Save(EtherCATConfig eni)
        {
            StringBuilder builder = new StringBuilder();
            // Disposing the writers flushes their content into the builder, so the string is read
            // only after both using blocks end.
            using (TextWriter stringWriter = new StringWriter(builder))
            {
                using (System.Xml.XmlWriter xw = System.Xml.XmlWriter.Create(stringWriter))
                {
                    // Passes false for the third argument, unlike the EC_EXTEND save, which passes
                    // true.
                    ParameterRepository.SerializeToXMLWriter(xw, eni, false);
                }
            }

            return builder.ToString();
        }
    }
}
