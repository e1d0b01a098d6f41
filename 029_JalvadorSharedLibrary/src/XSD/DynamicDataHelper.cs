/*
 * Reads controller dynamic data files into controllerDynamicData_t, validating them against three
 * schemas embedded in the assembly through one set of reader settings built once.
 */
using System.IO;
using System.Reflection;
using System.Xml;
using System.Windows.Forms;

namespace Jalvador.SharedLibrary.XSD {
/// <summary>
/// Contains functions for extracting dynamic data from controller files.
/// </summary>
public static class dynamicDataHelper
{
	private static XmlReaderSettings _xrs;

	static dynamicDataHelper()
	{
		_xrs = new XmlReaderSettings();
		ParameterRepository.PrepareXmlSettingsForSchemaValidation(_xrs, true);
		_xrs.DtdProcessing = DtdProcessing.Parse;
		// DTDs are parsed, but with a null resolver, external references are not fetched.
		_xrs.XmlResolver = null;
		// The schemas are read from manifest resources of the assembly that holds
		// controllerStaticData_t. A resource name that is not found yields a null stream.
		Assembly thisAssembly = typeof(controllerStaticData_t).Assembly;
		using (Stream xsd = thisAssembly.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.ControllerData.Common.ControllerDefsCommon.xsd"))
		{
			ParameterRepository.AddSchemaToXmlSettings(_xrs, xsd);
		}
		using (Stream xsd = thisAssembly.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.RefSchemas.DiagramData.xsd"))
		{
			ParameterRepository.AddSchemaToXmlSettings(_xrs, xsd);
		}
		using (Stream xsd = thisAssembly.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.ControllerData.Dynamic.MC_FILE.xsd"))
		{
			ParameterRepository.AddSchemaToXmlSettings(_xrs, xsd);
		}
	}

	public static void ReadControllerData(string fileName, out controllerDynamicData_t dynamicData)
	{
		// Every call shares the same _xrs settings.
		ParameterRepository.DeserializeFromXMLFile<controllerDynamicData_t>(fileName, _xrs, out dynamicData);
	}
}

}
