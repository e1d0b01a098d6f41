/*
 * Formula writer for an offset sine curve. The template is formatted once per instance from the
 * curve values before the base constructor runs, and the base writer emits it.
 */
using Jalvador.BaseLib;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.ProfilesLib.Logic
{
    internal class OffsetSinCurveFormulaeCodeOutput : FormulaeCodeOutput
    {
        /// <summary>
        /// Read once per type; the constructor fills it with Points, Start_y, X0, X1, Distance and
        /// TableStart in that order.
        /// </summary>
        static readonly string formulaeTemplate = XmlResourceLoader.LoadXmlResource("Jalvador.ProfilesLib.Logic.CodeGeneration.CodeWriters.OffsetSinCurveFormulae.xml", typeof(OffsetSinCurveFormulaeCodeOutput).Assembly);
        public OffsetSinCurveFormulaeCodeOutput(OffsetSinCurve curve) :
                base(curve, 
                SectorWriter.FormatFormulae(formulaeTemplate,
                curve.Values.Points,
                curve.Values.Start_y,
                curve.Values.X0,
                curve.Values.X1,
                curve.Values.Distance,
                curve.Values.TableStart))
        {
        }
    }
}
