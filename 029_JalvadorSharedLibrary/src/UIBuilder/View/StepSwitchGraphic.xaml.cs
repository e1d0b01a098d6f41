using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Jalvador.SharedLibrary.UIBuilder.Configuration;
using static Jalvador.SharedLibrary.UIBuilder.Configuration.UISetupGraphic;

namespace Jalvador.SharedLibrary.UIBuilder.View
{
    /// <summary>
    /// Interaction logic for StepSwitchGraphic.xaml
    /// </summary>
    public partial class StepSwitchGraphic
        : SwitchGraphicBase
    {
        #region Constructor(s)

        public StepSwitchGraphic()
        {
            InitializeComponent();
        }
        #endregion

        #region Private methods

        protected override void Init(double width, double height)
        {
            // The arguments are ignored here too; the base scales to __graphic.
            base.Init(__graphic.Width, __graphic.Height);

            // The cached coordinates must be set before SetLinesPosition and the animation
            // callbacks read them.
            CalculateGraphicArea();

            SetLinesPosition();

            // Each call to Init registers four more entries with the base registry, so a second
            // DataContext change animates every line twice.
            RegisterLinesForInterpolation();
        }

        //Setup variables to draw the step graphic
        private void CalculateGraphicArea()
        {
            // The Y values grow downwards from the top padding, as is usual on a WPF canvas, so a
            // larger level is drawn lower.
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

            double switchX = CalculateX(Context.SwitchPosition);

            if (Context.Orientation == GraphicOrientation.LeftToRight)
            {
                // The switch stroke is added so the begin line runs under the vertical switch line
                // and leaves no gap.
                __lBegin.Width = switchX - _graphicBeginX + __lSwitch.StrokeThickness;
                Canvas.SetLeft(__lBegin, _graphicBeginX);

                Canvas.SetLeft(__lSwitch, switchX);

                __lEnd.Width = _graphicEndX - switchX;
                Canvas.SetLeft(__lEnd, switchX);
            }
            else if (Context.Orientation == GraphicOrientation.RightToLeft)
            {
                // Mirrors the switch position about the graphic centre. Example: begin 10, end
                // 110, switchX 40 gives left = 110 - 30 = 80.
                double left = _graphicEndX - (switchX - _graphicBeginX);
                __lBegin.Width = left - _graphicBeginX + __lSwitch.StrokeThickness;
                Canvas.SetLeft(__lBegin, _graphicBeginX);

                Canvas.SetLeft(__lSwitch, left);

                __lEnd.Width = _graphicEndX - left;
                Canvas.SetLeft(__lEnd, left);
            }

            __lAxisX.Width = _graphicEndX - _graphicBeginX;
            Canvas.SetTop(__lAxisX, Math.Max(_initialLevelY, _endLevelY));
            Canvas.SetLeft(__lAxisX, _graphicBeginX);
            __lAxisX.Visibility = Context.ShowAxes ? Visibility.Visible : Visibility.Collapsed;

            __lAxisY.Height = Math.Max(_initialLevelY, _endLevelY) + __lAxisX.StrokeThickness;
            Canvas.SetTop(__lAxisY, 0);
            Canvas.SetLeft(__lAxisY, _graphicBeginX);
            __lAxisY.Visibility = Context.ShowAxes ? Visibility.Visible : Visibility.Collapsed;
        }

        private void RegisterLinesForInterpolation()
        {
            RegisterForLinearInterpolation(__lBegin, "Width", "SwitchPosition", newVal =>
            {
                double to = 0;

                if (Context.Orientation == GraphicOrientation.LeftToRight)
                {
                    // Width is measured from the line's own left edge, so its Canvas.Left is taken
                    // away from the absolute X.
                    to = CalculateX(newVal) //Calulate the abs position
                        //The line A starts at 0 position, so we need to calculate the relative position to the parent element.
                        //Because we discard the position difference of both lines A and R we must calculate it here new
                         - Canvas.GetLeft(__lBegin);
                }
                else if (Context.Orientation == GraphicOrientation.RightToLeft)
                {
                    // Here the width is the distance from the mirrored point back to the right
                    // edge. It is not the begin-to-switch distance that SetLinesPosition uses, so
                    // the two can differ.
                    to = _graphicEndX - CalculateX(newVal);
                }

                to += __lSwitch.StrokeThickness;

                return new LinearInterpolation
                {
                    From = __lBegin.ActualWidth,
                    To = to
                };
            });

            RegisterForLinearInterpolation(__lSwitch, "(Canvas.Left)", "SwitchPosition", newVal =>
            {
                double to = 0;

                if (Context.Orientation == GraphicOrientation.LeftToRight)
                {
                    to = CalculateX(newVal);
                }
                else if (Context.Orientation == GraphicOrientation.RightToLeft)
                {
                    to = _graphicEndX - (CalculateX(newVal) - _graphicBeginX);
                }

                return new LinearInterpolation
                {
                    From = Canvas.GetLeft(__lSwitch),
                    To = to
                };
            });

            RegisterForLinearInterpolation(__lEnd, "Width", "SwitchPosition", newVal =>
            {
                //WIDTH ANIMATION FIX:
                //The xaml code which represents the lines bounds this way:
                //RightLine Stretch (Canvas.Left = swichX) and (Canvas.Top = switchY) and stretched over the entire canvas width
                //LeftLine Stretch (Canvas.Left = 0) and (Canvas.Top = initialLevel) and stretched over the entire canvas width
                //This causes that lines overlaps each other to the right side, because they would move in different directions by changing their width.
                //To avoid this behavior we must adjust the width value by the difference of position value and width value before we start the animation
                double to = 0;
                if (Context.Orientation == GraphicOrientation.LeftToRight)
                {
                    double pos = CalculateX(newVal);
                    double left = Canvas.GetLeft(__lEnd);
                    // Shrinks the width by as much as the left edge moves, which keeps the right
                    // end fixed. Example: width 60, left 40, new pos 50 gives to = 50.
                    to = __lEnd.Width - (pos - left);
                }
                else if (Context.Orientation == GraphicOrientation.RightToLeft)
                {
                    double left = _graphicEndX - (CalculateX(newVal) - _graphicBeginX);
                    to = __lEnd.Width - (left - Canvas.GetLeft(__lEnd));
                }

                return new LinearInterpolation
                {
                    From = __lEnd.Width,
                    To = to
                };
            });

            RegisterForLinearInterpolation(__lEnd, "(Canvas.Left)", "SwitchPosition", newVal =>
            {
                double to = 0;
                if (Context.Orientation == GraphicOrientation.LeftToRight)
                {
                    to = CalculateX(newVal);
                }
                else if (Context.Orientation == GraphicOrientation.RightToLeft)
                {
                    to = _graphicEndX - (CalculateX(newVal) - _graphicBeginX);
                }

                return new LinearInterpolation
                {
                    From = Canvas.GetLeft(__lEnd),
                    To = to
                };
            });
        }
        #endregion

        #region Private fields
        private double _initialLevelY;
        private double _endLevelY;

        private double _graphicBeginX;
        private double _graphicEndX;
        #endregion
    }
}
