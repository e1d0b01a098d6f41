/*
 * Turns a piecewise curve sector into BASIC text. The text writes each control point as a row of
 * table values, then runs a loop that fills the output table by calling CAMLINK once per output
 * point. WriteTo first emits the variables tablestart, points, cam_define and t. It then walks the
 * sector's control points with a one-point look-behind and look-ahead so ControlPointIntegerType
 * can label each row, and appends the fixed interpolation loop. When the sector reports an input
 * error, only that error is written, as a comment, and no program text follows.
 */
using System;
using System.IO;
using Jalvador.ProfilesLib.CodeGeneration;
namespace Jalvador.ProfilesLib
{
    internal class CamLinkCodeOutput : ICommandCodeOutput
    {
        /// <summary>
        /// Each row writes five values starting at table index t and then moves t on by 10, so rows
        /// sit 10 entries apart; the interpolation loop relies on that spacing when it computes
        /// controlpoints=((t-cam_define)/10), e.g. three rows leave t at cam_define+30 and give 3.
        /// </summary>
        private const string ControlPointEntry = "TABLE(t,{0},{1},{2},{3},{4}):t=t+10\r\n";

        private const string InterpolationLoop = @"
controlpoints=((t-cam_define)/10)
segments=controlpoints-1

FOR point=0 TO points-1

	x = TABLE(cam_define + (segments * 10) + 1) * point / (points-1)

	' calculate
	CAMLINK(cam_define,controlpoints,0,1,x,1)

	' store
	TABLE(tablestart + point , TABLE(cam_define + 10*controlpoints))

NEXT point
";
        /// <summary>
        /// Type codes written as the first value of each control-point row.
        /// </summary>
        private const int CAMLINK_POINT_START = 1;
        private const int CAMLINK_POINT = 2;
        private const int CAMLINK_POINT_END = 3;
        private const int CAMLINK_LINE_START = 4;
        private const int CAMLINK_LINE_END = 5;
        
        private PiecewiseCurveSector _sector;

        public CamLinkCodeOutput(PiecewiseCurveSector sector)
        {
            _sector = sector;
        }

        public void WriteHeaderTo(StreamWriter stream)
        {
        }

        /// <summary>
        /// First and last points always get the start and end codes. A line start whose next point
        /// is the last, or a line end whose previous point is the first, is written as a plain
        /// point instead; e.g. first, LineStart, last gives codes 1, 2, 3.
        /// </summary>
        private int ControlPointIntegerType(PiecewiseCurveSector.PiecewiseProfileControlPoint previous,
                                            PiecewiseCurveSector.PiecewiseProfileControlPoint current,
                                            PiecewiseCurveSector.PiecewiseProfileControlPoint next)
        {
            if (current.IsFirst)
                return CAMLINK_POINT_START;
            if (current.IsLast)
                return CAMLINK_POINT_END;

            switch(current.Type)
            {
                case ProfilePointType.Point:
                    return CAMLINK_POINT;
                case ProfilePointType.LineStart:
                    if (next == null || !next.IsLast)
                        return CAMLINK_LINE_START;
                    else
                        return CAMLINK_POINT;
                case ProfilePointType.LineEnd:
                    if (previous == null || !previous.IsFirst)
                        return CAMLINK_LINE_END;
                    else
                        return CAMLINK_POINT;
                default:
                    return CAMLINK_POINT;
            }
        }

        public void WriteTo(StreamWriter stream)
        {
            if (_sector.HasInputError)
            {
                BasicCodeHelper.WriteCode("\r\n", stream);
                BasicCodeHelper.WriteComment(_sector.InputError, 80, stream);
                BasicCodeHelper.WriteCode("\r\n", stream);
                return;
            }
            
            BasicCodeHelper.WriteComment(" set the variables", 80, stream);
            BasicCodeHelper.WriteVariable("tablestart",_sector.TableStart, stream);
            BasicCodeHelper.WriteVariable("points",_sector.TableLength, stream);
            BasicCodeHelper.WriteVariable("cam_define",_sector.CamLinkInput, stream);
            BasicCodeHelper.WriteVariable("t","cam_define", stream);
            BasicCodeHelper.WriteCode("\r\n", stream);
            

            // Primes the enumerator so cur holds the first control point and next the second, if
            // there is one; prev starts as null because the first point has no predecessor.
            var itor = _sector.OutputGenerator.ControlPointsManager.ControlPoints.GetEnumerator();
            itor.MoveNext();

            PiecewiseCurveSector.PiecewiseProfileControlPoint prev = null, 
                                                              cur = (itor.Current as PiecewiseCurveSector.PiecewiseProfileControlPoint), 
                                                              next = null;

            if (itor.MoveNext())
                next = (itor.Current as PiecewiseCurveSector.PiecewiseProfileControlPoint);

            
            do
            {
                string line = BasicCodeHelper.FormatFormulae(ControlPointEntry, ControlPointIntegerType(prev, cur, next),
                                                                                cur.X,
                                                                                cur.Position,
                                                                                cur.Speed,
                                                                                cur.Acceleration);
                BasicCodeHelper.WriteCode(line, stream);

                // Shifts the three-point window forward by one; the loop ends once cur has moved
                // past the last point and become null.
                prev = cur;
                cur = next;
                
                itor.MoveNext();
                next = (itor.Current as PiecewiseCurveSector.PiecewiseProfileControlPoint);

            } while (cur != null);

            BasicCodeHelper.WriteCode(InterpolationLoop, stream);
        }
    }
}
