/*
 * Draws a step from an initial level to an end level at a switch position, with optional axes, and
 * keeps the lines moving together when the switch position changes. Init first initialises the
 * base, then caches the level and range coordinates, lays the lines out, and registers
 * interpolation callbacks that read those cached values. Layout and callbacks both handle
 * left-to-right and mirrored right-to-left orientation; for any other orientation the horizontal
 * placement is skipped.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Jalvador.DrivesLib.Models.BasicSetup;

namespace Jalvador.DrivesLib.Views.BasicSetup
{
    /// <summary>
    /// Interaction logic for StepSwitchGraphic.xaml
    /// </summary>
    public partial class StepSwitchGraphic : SwitchGraphicBase<SwitchGraphicData>
    {
        /// <summary>
        /// Coordinates filled by CalculateGraphicArea; the interpolation callbacks read the range
        /// ends later, so they use the values from the most recent Init.
        /// </summary>
        private double _initialLevelY;
        private double _endLevelY;
        private double _graphicBeginX;
        private double _graphicEndX;

        public StepSwitchGraphic()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order matters: SetLinesPosition and the callbacks use the fields that
        /// CalculateGraphicArea fills.
        /// </summary>
        protected override void Init(double width, double height)
        {
            base.Init(__graphic.Width, __graphic.Height);
            CalculateGraphicArea();
            SetLinesPosition();
            RegisterLinesForInterpolation();
        }

        private void CalculateGraphicArea()
        {
            _initialLevelY = CalculateY(Context.InitialLevel);
            _endLevelY = CalculateY(Context.EndLevel);
            _graphicBeginX = CalculateX(Context.GraphicStart);
            _graphicEndX = CalculateX(Context.GraphicEnd);
        }

        private void SetLinesPosition()
        {
            Canvas.SetTop(__lBegin, _initialLevelY);
            Canvas.SetTop(__lSwitch, Math.Min(_initialLevelY, _endLevelY));
            __lSwitch.Height = Math.Abs(_endLevelY - _initialLevelY) + __lEnd.StrokeThickness;
            Canvas.SetTop(__lEnd, _endLevelY);

            var sp = CalculateX(Context.SwitchPosition);
            if (Context.Orientation == BasicSetupGraphic.GraphicOrientation.LeftToRight)
            {
                // The begin line ends one stroke thickness past sp, so it runs under the vertical
                // switch line placed at sp.
                __lBegin.Width = sp - _graphicBeginX + __lSwitch.StrokeThickness;
                Canvas.SetLeft(__lBegin, _graphicBeginX);

                Canvas.SetLeft(__lSwitch, sp);

                __lEnd.Width = _graphicEndX - sp;
                Canvas.SetLeft(__lEnd, sp);
            }
            else if (Context.Orientation == BasicSetupGraphic.GraphicOrientation.RightToLeft)
            {
                // Right-to-left mirrors the switch point inside the range: with begin 10, end 110
                // and sp 30, rsp is 110 - 20 = 90.
                var rsp = _graphicEndX - (sp - _graphicBeginX);

                __lBegin.Width = rsp - _graphicBeginX + __lSwitch.StrokeThickness;
                Canvas.SetLeft(__lBegin, _graphicBeginX);

                Canvas.SetLeft(__lSwitch, rsp);

                __lEnd.Width = _graphicEndX - rsp;
                Canvas.SetLeft(__lEnd, rsp);
            }

            // Axis-X
            __lAxisX.Width = _graphicEndX - _graphicBeginX;
            Canvas.SetTop(__lAxisX, Math.Max(_initialLevelY, _endLevelY));
            Canvas.SetLeft(__lAxisX, _graphicBeginX);

            __lAxisX.Visibility = Context.ShowAxes ? Visibility.Visible : Visibility.Collapsed;

            // Axis-Y
            __lAxisY.Height = Math.Max(_initialLevelY, _endLevelY) + __lAxisX.StrokeThickness;
            Canvas.SetTop(__lAxisY, 0);
            Canvas.SetLeft(__lAxisY, _graphicBeginX);

            __lAxisY.Visibility = Context.ShowAxes ? Visibility.Visible : Visibility.Collapsed;
        }

        private void RegisterLinesForInterpolation()
        {
            // Each registration ties one element property to Context.SwitchPosition with a
            // callback that takes the new switch value and returns the From and To of a
            // LinearInterpolation, with From being the current value.
            RegisterForLinearInterpolation(__lBegin, nameof(__lBegin.Width), nameof(Context.SwitchPosition), (double newVal) =>
            {
                double width = 0;

                if (Context.Orientation == BasicSetupGraphic.GraphicOrientation.LeftToRight)
                    width = CalculateX(newVal) - Canvas.GetLeft(__lBegin);
                else if (Context.Orientation == BasicSetupGraphic.GraphicOrientation.RightToLeft)
                    width = _graphicEndX - CalculateX(newVal);

                // Both branches give the distance from the range start to the switch x, unmirrored
                // or mirrored (right-to-left: endX - x equals rsp - beginX). The stroke is then
                // added as in the layout, and any other orientation leaves only the stroke.
                width += __lSwitch.StrokeThickness;

                return new LinearInterpolation()
                {
                    From = __lBegin.ActualWidth,
                    To = width
                };
            });

            // Canvas.LeftProperty.Name gives the attached-property path (Canvas.Left), so the
            // switch line's left edge moves to the new x, mirrored for right-to-left.
            RegisterForLinearInterpolation(__lSwitch, $"(Canvas.{Canvas.LeftProperty.Name})", nameof(Context.SwitchPosition), (double newVal) =>
            {
                var left = 0.0;
                if (Context.Orientation == BasicSetupGraphic.GraphicOrientation.LeftToRight)
                    left = CalculateX(newVal);
                else if (Context.Orientation == BasicSetupGraphic.GraphicOrientation.RightToLeft)
                    left = _graphicEndX - (CalculateX(newVal) - _graphicBeginX);

                return new LinearInterpolation()
                {
                    From = Canvas.GetLeft(__lSwitch),
                    To = left
                };
            });

            RegisterForLinearInterpolation(__lEnd, nameof(__lEnd.Width), nameof(Context.SwitchPosition), (double newVal) =>
            {
                var width = 0.0;
                if (Context.Orientation == BasicSetupGraphic.GraphicOrientation.LeftToRight)
                {
                    var x = CalculateX(newVal);
                    var endLeft = Canvas.GetLeft(__lEnd);
                    // The end line keeps its right edge: it shrinks by as much as its left edge
                    // moves. For example, width 100 at left 50 with a new x of 70 gives 80, still
                    // ending at 150.
                    width = __lEnd.Width - (x - endLeft);  // Calculate the new width of the line according to the new position
                }
                else if (Context.Orientation == BasicSetupGraphic.GraphicOrientation.RightToLeft)
                {
                    var x = _graphicEndX - (CalculateX(newVal) - _graphicBeginX);
                    width = __lEnd.Width - (x - Canvas.GetLeft(__lEnd));  // Calculate the new width of the line according to the new position
                }

                return new LinearInterpolation()
                {
                    From = __lEnd.Width,
                    To = width
                };
            });

            // The end line's left moves to the same x as the switch line, pairing with the width
            // change above.
            RegisterForLinearInterpolation(__lEnd, $"(Canvas.{Canvas.LeftProperty.Name})", nameof(Context.SwitchPosition), (double newVal) =>
            {
                var left = 0.0;
                if (Context.Orientation == BasicSetupGraphic.GraphicOrientation.LeftToRight)
                    left = CalculateX(newVal);
                else if (Context.Orientation == BasicSetupGraphic.GraphicOrientation.RightToLeft)
                    left = _graphicEndX - (CalculateX(newVal) - _graphicBeginX);


                return new LinearInterpolation()
                {
                    From = Canvas.GetLeft(__lEnd),
                    To = left
                };
            });
        }
    }
}
