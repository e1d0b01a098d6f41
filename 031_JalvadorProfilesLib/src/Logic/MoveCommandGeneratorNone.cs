/*
 * An ICodeWriter shared through Singleton; its header and body writers both leave the target
 * element unchanged.
 */
namespace Jalvador.ProfilesLib.Logic {
    using Jalvador.BaseLib;
    using System.Xml.Linq;

    class MoveCommandGeneratorNone : Singleton<MoveCommandGeneratorNone>, ICodeWriter {
        public MoveCommandGeneratorNone() {
        }

        public void WriteHeaderTo(XElement stream) {
        }

        public void WriteTo(XElement stream) {
        }        
    }
}
