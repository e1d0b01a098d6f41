/*
 * Writes the sector's generated points as BASIC table values, starting at the sector's table start
 * and covering its table length; the header stays empty.
 */
using System.IO;
using Jalvador.ProfilesLib.CodeGeneration;
namespace Jalvador.ProfilesLib
{
    internal class PointsCodeOutput : ICommandCodeOutput
    {
        private Sector _sector;

        public PointsCodeOutput(Sector sector)
        {
            _sector = sector;
        }

        public void WriteHeaderTo(StreamWriter stream)
        {
        }

        public void WriteTo(StreamWriter sw)
        {
            BasicCodeHelper.WriteTableValues(_sector.OutputGenerator.Points, _sector.TableStart, _sector.TableLength, 80, sw);
        }
    }
}
