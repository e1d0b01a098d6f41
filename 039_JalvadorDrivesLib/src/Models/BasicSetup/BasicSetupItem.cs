/*
 * Abstract base giving every setup item a Dependencies list, read from XML into a collection
 * created up front so it is never null.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Jalvador.DrivesLib.Models.BasicSetup
{
    [System.Serializable]
    public abstract class BasicSetupItem : BasicSetupObject
    {
        [XmlArray("Dependencies")]
        [XmlArrayItem("Dependence")]
        public Collection<BasicSetupItemDependence> Dependencies { get; } = new Collection<BasicSetupItemDependence>();
    }
}
