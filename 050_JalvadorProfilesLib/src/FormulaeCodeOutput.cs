/*
 * Writes a commented points assignment taken from the sector's table length, followed by the
 * caller's formula text unchanged; the header is left empty.
 */
using System.IO;
using Jalvador.ProfilesLib.CodeGeneration;
namespace Jalvador.ProfilesLib
{
    internal class FormulaeCodeOutput : ICommandCodeOutput
    {
        Sector _sector;
        string _formulae;

        public FormulaeCodeOutput(Sector sector, string formulae)
        {
            _sector = sector;
            _formulae = formulae;
        }

        public void WriteHeaderTo(StreamWriter stream)
        {
        }

        public void WriteTo(StreamWriter stream)
        {
            BasicCodeHelper.WriteComment(" set the variables", 80, stream);
            BasicCodeHelper.WriteVariable("points",_sector.TableLength, stream);
            BasicCodeHelper.WriteCode(_formulae, stream);
        }
    }
}
