/*
 * Formula writer for an offset sine curve with a constant-speed middle part. The template is
 * formatted from the sector values before the base constructor runs, and the base writer emits it.
 */
using Jalvador.BaseLib;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.ProfilesLib.Logic
{
    internal class OffsetSinSpeedConstCurveFormulaeCodeOutput : FormulaeCodeOutput
    {
        /// <summary>
        /// Read once per type; filled with Points, Start_y, X1, X2, X3, X4, Basedist, Excitedist
        /// and TableStart in that order.
        /// </summary>
        static readonly string formulaeTemplate = XmlResourceLoader.LoadXmlResource("Jalvador.ProfilesLib.Logic.CodeGeneration.CodeWriters.OffsetSinSpeedConstCurveFormulae.xml", typeof(OffsetSinSpeedConstCurveFormulaeCodeOutput).Assembly);

        public OffsetSinSpeedConstCurveFormulaeCodeOutput(OffsetSinSpeedConstCurve sector)
            : base(sector,
                SectorWriter.FormatFormulae(formulaeTemplate,
                    sector.Values.Points,
                    sector.Values.Start_y,
                    sector.Values.X1,
                    sector.Values.X2,
                    sector.Values.X3,
                    sector.Values.X4,
                    sector.Values.Basedist,
                    sector.Values.Excitedist,
                    sector.Values.TableStart))
        {
        }
    }
}
