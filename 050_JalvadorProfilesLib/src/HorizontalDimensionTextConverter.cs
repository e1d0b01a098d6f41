/*
 * Picks the localized label for a sector's horizontal axis by visiting the sector's movement.
 * GetHorizontalDimensionText builds a one-off converter holding the sector and the short-text
 * flag, passes it to the movement's ApplyOperator, and reads back Text, which the matching ApplyOn
 * overload fills in. The label depends on the movement kind and, for a plain movement, on the
 * sector's output type.
 */
using System;
using Jalvador.ProfilesLib.Controllers;
using Jalvador.ProfilesLib.Properties;

namespace Jalvador.ProfilesLib
{
    public class HorizontalDimensionTextConverter : IMovementOperator
    {
        #region [private fields]

        bool _shortText;
        Sector _sector;
        /// <summary>
        /// Result slot written by an ApplyOn overload; it stays null if none of them runs.
        /// </summary>
        string Text;

        #endregion

        #region [constructors]

        HorizontalDimensionTextConverter(Sector sector, bool shortText)
        {
            _sector = sector;
            _shortText = shortText;
        }

        #endregion

        #region [public methods]

        /// <summary>
        /// The constructor is private, so this static method is the only way in, and each call uses
        /// a fresh converter.
        /// </summary>
        public static string GetHorizontalDimensionText(Sector sector, bool shortText)
        {
            var converter = new HorizontalDimensionTextConverter(sector, shortText);
            sector.Move.ApplyOperator(converter);
            return converter.Text;
        }

        #endregion

        #region [IMovementOperator implementation]

        /// <summary>
        /// Points, Formulae and CamLink share one label, except that piecewise sectors use the X
        /// label; FlexLink takes the link axis from the sector.
        /// </summary>
        void IMovementOperator.ApplyOn(Movement_None move)
        {
            if (_sector.OutputType == OutputType.Points || _sector.OutputType == OutputType.Formulae || _sector.OutputType == OutputType.CamLink)
            {
                if (_sector is PiecewiseCurveSector)
                    Text = Localizable.StrX;
                else
                    Text = Localizable.StrTablePoint;
            }
            else if (_sector.OutputType == OutputType.FlexLink)
            {
                if (_shortText)
                    Text = Localizable.StrLinkPos;
                else
                {
                    var baseSector = _sector as BaseSinCurveSector;
                    Text = String.Format(Localizable.StrPositionOnAxis_0, baseSector.LinkAxis);
                }
            }
            else
                Text = Localizable.StrX;
        }

        void IMovementOperator.ApplyOn(Movement_CAM move)
        {
            Text = Localizable.StrTime;
        }

        /// <summary>
        /// Unlike the plain case, the axis here comes from the movement itself.
        /// </summary>
        void IMovementOperator.ApplyOn(Movement_CAMBOX move)
        {
            if (_shortText)
                Text = Localizable.StrLinkPos;
            else
                Text = String.Format(Localizable.StrPositionOnAxis_0, move.LinkAxis);
        }

        #endregion
    }
}
