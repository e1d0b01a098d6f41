/*
 * Turns a piecewise sector into CamLink table code as XML statements. WriteHeaderTo writes
 * nothing. If the sector reports an input error, WriteTo writes only that error as a comment
 * between two breaks. Otherwise it sets four variables and writes one table row per control point.
 * It classifies each point with ControlPointIntegerType, using a sliding window of previous,
 * current and next point. It ends by appending the interpolation loop loaded from the assembly.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.ProfilesLib.Logic
{
    internal class CamLinkCodeOutput : ICodeWriter
    {
        /// <summary>
        /// Sector whose error state, table settings, CamLink input and control points drive
        /// WriteTo.
        /// </summary>
        private PiecewiseCurve _sector;
        public CamLinkCodeOutput(PiecewiseCurve sector)
        {
            _sector = sector;
        }

        public void WriteHeaderTo(XElement stream)
        {
        }

        /// <summary>
        /// Row type codes written as the first entry of each table row.
        /// </summary>
        const int CAMLINK_POINT_START = 1;
        const int CAMLINK_POINT = 2;
        const int CAMLINK_POINT_END = 3;
        const int CAMLINK_LINE_START = 4;
        const int CAMLINK_LINE_END = 5;

        /// <summary>
        /// IsFirst and IsLast win over the point's own type. A LineStart directly before the last
        /// point, or a LineEnd directly after the first, is written as a plain point instead. For
        /// example, the sequence first, LineStart, last gives codes 1, 2, 3, not 1, 4, 3. A null
        /// previous or next means there is no neighbour on that side.
        /// </summary>
        int ControlPointIntegerType(PiecewiseProfileControlPoint previous, PiecewiseProfileControlPoint current,
            PiecewiseProfileControlPoint next)
        {
            if (current.IsFirst)
                return CAMLINK_POINT_START;
            if (current.IsLast)
                return CAMLINK_POINT_END;
            switch (current.Type)
            {
                case ProfilePointType.Point:
                    return CAMLINK_POINT;
                case ProfilePointType.LineStart:
                    if (next != null && next.IsLast)
                        return CAMLINK_POINT; // section will be dissolved anyway
                    return CAMLINK_LINE_START;
                case ProfilePointType.LineEnd:
                    if (previous != null && previous.IsFirst)
                        return CAMLINK_POINT; // section will be dissolved anyway
                    return CAMLINK_LINE_END;
                // Any type not listed falls back to the plain point code rather than throwing.
                default:  // fault
                    return CAMLINK_POINT;
            }
        }

        /// <summary>
        /// Loaded once for the type and shared by every instance; appended unchanged apart from
        /// formatting after the rows.
        /// </summary>
        static readonly string InterpolationLoop = XmlResourceLoader.LoadXmlResource("Jalvador.ProfilesLib.Logic.CodeGeneration.CodeWriters.CamLinkCodeOutput.xml", typeof(CamLinkCodeOutput).Assembly);

        public void WriteTo(XElement stream)
        {
            // This early return keeps a faulty sector from producing any variables or table rows,
            // only the error text.
            if (_sector.HasInputError)
            {
                stream.Add(new XElement("br"));
                SectorWriter.WriteComment(_sector.InputError, 80, stream);
                stream.Add(new XElement("br"));
                return;
            }
            SectorWriter.WriteComment("set the variables", 80, stream);
            SectorWriter.WriteVariable("tablestart", _sector.TableStart, "DINT", stream);
            SectorWriter.WriteVariable("points", _sector.TableLength, "DINT", stream);
            SectorWriter.WriteVariable("cam_define", _sector.CamLinkInput, "DINT", stream);
            // t is the running table index; it starts at the value of cam_define and is advanced
            // after every row.
            SectorWriter.WriteVariable("t", @"cam_define", "DINT", stream);
            stream.Add(new XElement("br"));
            // The loop expects at least one control point, because the first Current is read
            // without checking the result of MoveNext.
            using (var enumerator = _sector.Interpolator.ControlPoints.GetEnumerator())
            {
                enumerator.MoveNext();
                PiecewiseProfileControlPoint previous = null;
                PiecewiseProfileControlPoint current = enumerator.Current as PiecewiseProfileControlPoint;
                PiecewiseProfileControlPoint next = null;
                if (enumerator.MoveNext())
                    next = enumerator.Current as PiecewiseProfileControlPoint;
                do
                {
                    // Each row holds five entries in a fixed order: type code, X, Position, Speed,
                    // Acceleration. The following set statement moves t on by 10 for the next row.
                    stream.Add(
                         new XElement("sequence",
                            new XElement("table",
                                new XAttribute("index", "t"),
                                new XElement("entry", new XAttribute("value", ControlPointIntegerType(previous, current, next).ToString())),
                                new XElement("entry", new XAttribute("value", SectorWriter.DoubleToString(current.X))),
                                new XElement("entry", new XAttribute("value", SectorWriter.DoubleToString(current.Position))),
                                new XElement("entry", new XAttribute("value", SectorWriter.DoubleToString(current.Speed))),
                                new XElement("entry", new XAttribute("value", SectorWriter.DoubleToString(current.Acceleration)))
                                ),
                            new XElement("set",
                                new XAttribute("variable", "t"),
                                new XAttribute("value", "t+10")
                            )));
                    // The window shifts by one point per row. The loop ends when the shifted-in
                    // current is null, so the next value read after the last point has to come out
                    // null.
                    previous = current;
                    current = next;
                    enumerator.MoveNext();
                    next = enumerator.Current as PiecewiseProfileControlPoint;
                } while (current != null);
                // Only the element children of the formatted loop are added, so any top-level text
                // nodes in it are dropped.
                stream.Add(SectorWriter.FormatFormulae(InterpolationLoop).Nodes().OfType<XElement>());
            }
        }
    }
}
