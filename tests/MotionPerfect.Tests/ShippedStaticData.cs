using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Jalvador.SharedLibrary.XSD;

namespace MotionPerfect.Tests
{
    /// <summary>
    /// The controller static data that 029 ships to the program's XMLData folder (copied beside the tests), read as
    /// staticDataHelper reads it: against the schemas it adds, in its order. ParameterRepository, which staticDataHelper
    /// goes through, holds a WPF ResourceDictionary that Mono cannot load.
    /// </summary>
    internal static class ShippedStaticData
    {
        public static string FileOf(int productId)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(ShippedStaticData).Assembly.Location), "XMLData", "ControllerData", "Static",
                string.Format("Controller_{0}.xml", productId));
        }

        public static controllerStaticData_t Read(int productId)
        {
            var xrs = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            var asm = typeof(controllerStaticData_t).Assembly;
            foreach (var schema in new[] { "ControllerData.Common.ControllerDefsCommon.xsd", "RefSchemas.DiagramData.xsd", "ControllerData.Static.ProductData.xsd" })
                using (var s = asm.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData." + schema))
                    xrs.Schemas.Add(System.Xml.Schema.XmlSchema.Read(s, null));
            xrs.ValidationEventHandler += (o, e) => { throw new XmlException(e.Message); };
            using (var xr = XmlReader.Create(FileOf(productId), xrs))
                return (controllerStaticData_t)new XmlSerializer(typeof(controllerStaticData_t)).Deserialize(xr);
        }
    }
}
