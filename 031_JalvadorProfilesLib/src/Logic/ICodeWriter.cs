/*
 * Contract for writing a curve's header and body into XML elements.
 */
using System.Xml.Linq;

namespace Jalvador.ProfilesLib.Logic
{
    public interface ICodeWriter
    {
        void WriteHeaderTo(XElement stream);
        void WriteTo(XElement stream);
    }
}
