/*
 * Declares an empty configuration type serialized under the root element BasicSetup, with all
 * members inherited from UISetupConfiguration.
 */
using System.Xml.Serialization;
using System.Linq.Expressions;
using Jalvador.SharedLibrary.UIBuilder.Configuration;

namespace Jalvador.DrivesLib.Models.BasicSetup
{
    [XmlRoot("BasicSetup")]
    public class BasicSetupConfiguration : UISetupConfiguration
    {
        public BasicSetupConfiguration()
        {
        }
    }
}
