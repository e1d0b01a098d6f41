/*
 * Formula writer for a plain sine curve; the template is formatted from the sector values, and the
 * base writer emits it.
 */
using Jalvador.BaseLib;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.ProfilesLib.Logic
{
    internal class SinCurveFormulaeCodeOutput : FormulaeCodeOutput
    {
        /// <summary>
        /// Read once per type; Distance is passed first here, then Points, Start_y and TableStart.
        /// </summary>
        static readonly string formulaeTemplate = XmlResourceLoader.LoadXmlResource("Jalvador.ProfilesLib.Logic.CodeGeneration.CodeWriters.SinCurveOutputFormulae.xml", typeof(SinCurveFormulaeCodeOutput).Assembly);

        public SinCurveFormulaeCodeOutput(SinCurve sector)
            : base(sector,
                SectorWriter.FormatFormulae(formulaeTemplate,
                    sector.Values.Distance,
                    sector.Values.Points,
                    sector.Values.Start_y,
                    sector.Values.TableStart))
        {
        }
    }
}
