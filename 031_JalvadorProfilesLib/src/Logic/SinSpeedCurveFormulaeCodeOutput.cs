/*
 * Formula writer for a sine-speed curve. The template is formatted from the sector values before
 * the base constructor runs, and the base writer emits it.
 */
using Jalvador.BaseLib;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.ProfilesLib.Logic
{
    internal class SinSpeedCurveFormulaeCodeOutput : FormulaeCodeOutput
    {
        /// <summary>
        /// Read once per type; filled with Points, Base_dist, Excite_dist, Start_y and TableStart
        /// in that order.
        /// </summary>
        static readonly string formulaeTemplate = XmlResourceLoader.LoadXmlResource("Jalvador.ProfilesLib.Logic.CodeGeneration.CodeWriters.SinSpeedCurveFormulae.xml", typeof(SinSpeedCurveFormulaeCodeOutput).Assembly);

        public SinSpeedCurveFormulaeCodeOutput(SinSpeedCurve sector)
            : base(sector,
                SectorWriter.FormatFormulae(formulaeTemplate, 
                sector.Values.Points,
                sector.Values.Base_dist, 
                sector.Values.Excite_dist,
                sector.Values.Start_y,
                sector.Values.TableStart))
        {
        }
    }
}
