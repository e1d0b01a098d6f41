/*
 * Base writer for sectors whose table is produced by formulas rather than by listed points. A
 * subclass hands in a formulae element that is already formatted. WriteTo writes a comment and the
 * points variable, then copies in the element children of that formulae element. The header is
 * left empty.
 */
using System.Linq;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.ProfilesLib.Logic
{
    internal class FormulaeCodeOutput : ICodeWriter
    {
        private Curve _sector;
        private XElement _formulae;
        public FormulaeCodeOutput(Curve sector, XElement formulae)
        {
            _sector = sector;
            _formulae = formulae;
        }

        public void WriteHeaderTo(XElement stream)
        {
        }

        public void WriteTo(XElement stream)
        {
            SectorWriter.WriteComment("set the variables", 80, stream);
            SectorWriter.WriteVariable("points", _sector.TableLength, "DINT", stream);
            // Copies only element nodes, so text between elements in the formatted formulae is not
            // carried over.
            stream.Add(_formulae.Nodes().OfType<XElement>());
        }
    }
}
