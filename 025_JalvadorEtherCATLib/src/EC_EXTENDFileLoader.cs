#region Using Directives

using System.IO;
using System.Xml;
using Jalvador.EtherCATLib.EC_EXTEND;
using Jalvador.SharedLibrary;

#endregion Using Directives

namespace Jalvador.EtherCATLib
{
    /// <summary>
    /// Provides support for reading EC_EXTEND configuration files.
    /// </summary>
    public class EC_EXTENDFileLoader
    {
        /// <summary>
        /// Loads the specified EC_EXTEND configuration XML file.
        /// </summary>
        /// <param name="path">The path to the XML file.</param>
        /// <returns></returns>
        public static EtherCAT_t Load(string path)
        {
            // Starts as null; the repository call fills it by reference, so a caller sees null
            // only if that call leaves it unset.
            EtherCAT_t retVal = null;
            ParameterRepository.DeserializeFromXMLFile(path, (System.IO.Stream)null, out retVal);
            return retVal;
        }

        #region Save

        /// <summary>
        /// Saves the specifiedd EC_EXTEND file to disk.
        /// </summary>
        /// <param name="data">The EC_EXTEND file to save.</param>
        /// <param name="path">The path to the XML file.</param>
        public static void Save(EtherCAT_t data, string path)
        {
            // CloseOutput releases the file handle when the writer is disposed; the declaration is
            // omitted and duplicate namespace declarations are dropped from the output.
            using (XmlWriter sw = XmlWriter.Create(path,
                                            new XmlWriterSettings { CloseOutput = true, Indent = true, OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Auto,
                                                                    NamespaceHandling = NamespaceHandling.OmitDuplicates, DoNotEscapeUriAttributes = true }))
            {
                // The third argument is true here and false for ENI output, so the two formats are
                // written differently.
                ParameterRepository.SerializeToXMLWriter(sw, data, true);
            }
        }

        #endregion Save
    }
}
