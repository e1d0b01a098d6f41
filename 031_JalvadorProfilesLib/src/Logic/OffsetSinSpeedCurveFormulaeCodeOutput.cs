/*
 * Formula writer for an offset sine-speed curve. The template is formatted from the sector values
 * before the base constructor runs, and the base writer emits it.
 */
using Jalvador.BaseLib;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.ProfilesLib.Logic
{
    internal class OffsetSinSpeedCurveFormulaeCodeOutput : FormulaeCodeOutput
    {
        /// <summary>
        /// Read once per type; filled with Points, Start_y, X0, X1, Basedist, Excitedist and
        /// TableStart in that order.
        /// </summary>
        static readonly string formulaeTemplate = XmlResourceLoader.LoadXmlResource("Jalvador.ProfilesLib.Logic.CodeGeneration.CodeWriters.OffsetSinSpeedCurveFormulae.xml", typeof(OffsetSinSpeedCurveFormulaeCodeOutput).Assembly);
        public OffsetSinSpeedCurveFormulaeCodeOutput(OffsetSinSpeedCurve sector)
            : base(sector,
                SectorWriter.FormatFormulae(formulaeTemplate,
                    sector.Values.Points,
                    sector.Values.Start_y,
                    sector.Values.X0,
                    sector.Values.X1,
                    sector.Values.Basedist,
                    sector.Values.Excitedist,
                    sector.Values.TableStart))
        {
        }
    }
}
