/*
 * Formula writer for a sine curve with a constant part. The template is formatted once per
 * instance from the sector values before the base constructor runs, and the base writer emits it.
 */
using Jalvador.BaseLib;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.ProfilesLib.Logic
{
    internal class SinConstCurveFormulaeCodeOutput : FormulaeCodeOutput
    {
        /// <summary>
        /// Read once per type; filled with Points, Start_y, X0, X1, C0, C1, C2, K0, K1, K2 and
        /// TableStart in that order.
        /// </summary>
        static readonly string formulaeTemplate = XmlResourceLoader.LoadXmlResource("Jalvador.ProfilesLib.Logic.CodeGeneration.CodeWriters.SinConstCurveFormulae.xml", typeof(SinConstCurveFormulaeCodeOutput).Assembly);

        public SinConstCurveFormulaeCodeOutput(SinConstCurve sector)
                 : base(sector,
                SectorWriter.FormatFormulae(
                    formulaeTemplate,
                    sector.Values.Points,
                    sector.Values.Start_y,
                    sector.Values.X0,
                    sector.Values.X1,
                    sector.Values.C0,
                    sector.Values.C1,
                    sector.Values.C2,
                    sector.Values.K0,
                    sector.Values.K1,
                    sector.Values.K2,
                    sector.Values.TableStart))
        {
        }
    }
}
