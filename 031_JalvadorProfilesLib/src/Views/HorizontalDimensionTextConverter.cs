/*
 * Chooses the localized horizontal-axis label for a curve by visiting its movement type, with one
 * ApplyOn overload per movement kind. The curve and a short-text flag are fixed at construction.
 * Time-based movements get the time label, and link movements get a link-position label that the
 * short form leaves without the axis name. The no-movement case decides from the curve's output
 * type and class.
 */
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.ProfilesLib.Views
{
    public class HorizontalDimensionTextConverter : IMovementOperator<string>
    {
        Curve _sector;
        bool _shortText;
        public HorizontalDimensionTextConverter(Curve sector, bool shortText)
        {
            _sector = sector;
            _shortText = shortText;
        }
        string IMovementOperator<string>.ApplyOn(Movement_None move)
        {
            // Kinematics, formulae and cam-link curves are labelled by curve class: piecewise as
            // X, time-locked interval as time in seconds, any other as table point.
            if (_sector.OutputType == OutputType.Kinematics || _sector.OutputType == OutputType.Formulae || _sector.OutputType == OutputType.CamLink)
            {
                if (_sector is PiecewiseCurve)
                    return Properties.Localizable.StrX;
                else if (_sector is TimeLockedIntervalPiecewiseCurve)
                    return Properties.Localizable.StrTime_s;
                else
                    return Properties.Localizable.StrTablePoint;
            }
            else if (_sector.OutputType == OutputType.FlexLink)
            {
                if (_shortText)
                    return Properties.Localizable.StrLinkPos;
                // The long form names the link axis read from the curve as a BaseSinCurve.
                return string.Format(Properties.Localizable.StrPositionOnAxis_0, (_sector as BaseSinCurve).LinkAxis);
            }
            return Properties.Localizable.StrX;
        }
        string IMovementOperator<string>.ApplyOn(Movement_CAM move)
        {
            return Properties.Localizable.StrTime;
        }
        string IMovementOperator<string>.ApplyOn(Movement_CAMBOX move)
        {
            if (_shortText)
                return Properties.Localizable.StrLinkPos;
            // The long form takes the axis name from the movement itself rather than from the
            // curve.
            return string.Format(Properties.Localizable.StrPositionOnAxis_0, move.LinkAxis);
        }
        string IMovementOperator<string>.ApplyOn(Movement_AccelerationProfile move)
        {
            return Properties.Localizable.StrTime;
        }
        string IMovementOperator<string>.ApplyOn(Movement_VelocityProfile move)
        {
            return Properties.Localizable.StrTime;
        }
        string IMovementOperator<string>.ApplyOn(Movement_PositionProfile move)
        {
            return Properties.Localizable.StrTime;
        }
    }
}
