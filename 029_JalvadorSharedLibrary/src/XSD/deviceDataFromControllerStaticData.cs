/*
 * Binds the controller static-data XML root, which is a baseController_t with communications
 * settings added. Files of this kind are read with reader settings that validate against three
 * embedded schemas.
 */
using System;
using System.Xml;
using System.Xml.Serialization;


namespace Jalvador.SharedLibrary.XSD
{
    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "belladex:controllers:staticData")]
    [System.Xml.Serialization.XmlRootAttribute("Controller", Namespace = "belladex:controllers:staticData", IsNullable = false)]
    public class controllerStaticData_t : baseController_t
    {
        public communicationsConfig_t Communications { get; set; }
    }

    public static class staticDataHelper
    {
        static XmlReaderSettings _xrs = null;
        /// <summary>
        /// Runs once, before the first use of staticDataHelper, so every read shares the same
        /// settings and schema set. Each resource stream is disposed once its schema has been
        /// added, and any DTD in the input is parsed rather than refused.
        /// </summary>
        static staticDataHelper()
        {
            _xrs = new XmlReaderSettings();
            ParameterRepository.PrepareXmlSettingsForSchemaValidation(_xrs, false);
            _xrs.DtdProcessing = System.Xml.DtdProcessing.Parse;
            System.Reflection.Assembly execAssembly = typeof(controllerStaticData_t).Assembly;
            using (var strSchemaCCS = execAssembly.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.ControllerData.Common.ControllerDefsCommon.xsd"))
            {
                ParameterRepository.AddSchemaToXmlSettings(_xrs, strSchemaCCS);
            }
            using (var strSchemaRS = execAssembly.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.RefSchemas.DiagramData.xsd"))
            {
                ParameterRepository.AddSchemaToXmlSettings(_xrs, strSchemaRS);
            }
            using (var strSchemaRS = execAssembly.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.ControllerData.Static.ProductData.xsd"))
            {
                ParameterRepository.AddSchemaToXmlSettings(_xrs, strSchemaRS);
            }
        }

        public static void ReadControllerData(string fileName, out controllerStaticData_t driveData)
        {
            // The result comes back through the out parameter. Exceptions from ParameterRepository
            // are not caught here.
            ParameterRepository.DeserializeFromXMLFile<controllerStaticData_t>(fileName, _xrs, out driveData);
        }
    }
}
