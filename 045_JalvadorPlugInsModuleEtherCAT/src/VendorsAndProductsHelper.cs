using System;
using System.IO;
using System.Xml;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
	/// <summary>
	/// Loads the vendor and product list through one shared set of schema-validating reader
	/// settings, built once per process.
	/// </summary>
	public class VendorsAndProductsHelper 
	{
		private static Type _myType;
		private static XmlReaderSettings _xrs;

		static VendorsAndProductsHelper()
		{
			_myType = typeof(VendorsAndProductsHelper);

			_xrs = new XmlReaderSettings();
			ParameterRepository.PrepareXmlSettingsForSchemaValidation(_xrs, false);
			// DTDs are parsed but with no resolver set, so external DTDs and entities cannot be
			// fetched.
			_xrs.DtdProcessing = DtdProcessing.Parse;
			_xrs.XmlResolver = null;

			// Both schemas are added to the same settings, so documents are checked against the
			// shared diagram schema and the vendor schema together.
			using (Stream strm = typeof(ParameterRepository).Assembly.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.RefSchemas.DiagramData.xsd"))
			{
				ParameterRepository.AddSchemaToXmlSettings(_xrs, strm);
			}
			using (Stream strm = _myType.Assembly.GetManifestResourceStream("Jalvador.PlugIns.ModuleEtherCAT.XMLData.DriveData.EtherCAT.VendorsAndProducts.xsd"))
			{
				ParameterRepository.AddSchemaToXmlSettings(_xrs, strm);
			}
		}

		/// <summary>
		/// Read Vendors and Products from file.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="vendorsAndProducts">Vendors and products.</param>
		public static void ReadFile(string fileName, out Vendors_t vendorsAndProducts)
		{
			ParameterRepository.DeserializeFromXMLFile(fileName, _xrs, out vendorsAndProducts);
		}
		/// <summary>
		/// Read Vendors and Products from inbuilt Xml file
		/// </summary>
		/// <param name="streamPath">Name of file</param>
		public static void ReadStream(string streamPath, out Vendors_t vendorsAndProducts)
		{
			// The resource name must match exactly, including the assembly's default namespace.
			using (Stream strm = _myType.Assembly.GetManifestResourceStream(streamPath))
			{   //for pulling vendorsAndProducts from Stream instead of file
				ParameterRepository.DeserializeFromXMLStream<Vendors_t>(strm, _xrs, out vendorsAndProducts);
			}
		}
	}
}
