using System.Xml.Serialization;

using Jalvador.BaseLib;
using Jalvador.EtherCATLib.Properties;
using Jalvador.EtherCATLib.EC_EXTEND;
using Jalvador.EtherCATLib.Interfaces;
using Jalvador.EtherCATLib.ESI;
using Jalvador.SharedLibrary;


namespace Jalvador.EtherCATLib
{
}
