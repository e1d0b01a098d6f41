/*
 * Lays out the axes and a three-part level graphic on a canvas. After base initialisation,
 * SetLinesPosition turns the context's graphic range, switch range and two levels into positions
 * through CalculateX and CalculateY. It then sizes and places the begin line, the switch element
 * between sx0 and sx1, and the end line.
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
    /// Interaction logic for CurveSwitchGraphic.xaml
    /// </summary>
    public partial class CurveSwitchGraphic : SwitchGraphicBase<CurveSwitchGraphicData>
    {
        public CurveSwitchGraphic()
        {
            InitializeComponent();
        }

        protected override void Init(double width, double height)
        {
            base.Init(__graphic.Width, __graphic.Height);
            SetLinesPosition();
        }

        private void SetLinesPosition()
        {
            var gx0 = CalculateX(Context.GraphicStart);
            var gx1 = CalculateX(Context.GraphicEnd);
            var sx0 = CalculateX(Context.SwitchStartPosition);
            var sx1 = CalculateX(Context.SwitchEndPosition);
            var y0 = CalculateY(Context.InitialLevel);
            var y1 = CalculateY(Context.EndLevel);

            // Axis-X
            __lAxisX.Width = gx1 - gx0;
            // WPF canvas y grows downward, so Math.Max puts the x axis at the lower of the two
            // levels: y0=80 and y1=20 place it at 80.
            Canvas.SetTop(__lAxisX, Math.Max(y0, y1));
            Canvas.SetLeft(__lAxisX, gx0);

            __lAxisX.Visibility = Context.ShowAxes ? Visibility.Visible : Visibility.Collapsed;

            // Axis-Y
            __lAxisY.Height = Math.Max(y0, y1) + __lAxisX.StrokeThickness;
            Canvas.SetTop(__lAxisY, 0);
            Canvas.SetLeft(__lAxisY, gx0);

            __lAxisY.Visibility = Context.ShowAxes ? Visibility.Visible : Visibility.Collapsed;

            // Begin
            __lBegin.Width = sx0 - gx0 + 1;
            Canvas.SetLeft(__lBegin, gx0);
            Canvas.SetTop(__lBegin, y0);

            // Switch
            __cSwitch.Height = Math.Abs(y1 - y0) + __lEnd.StrokeThickness;
            __cSwitch.Width = sx1 - sx0 + 1;

            Canvas.SetLeft(__cSwitch, sx0);
            Canvas.SetTop(__cSwitch, Math.Min(y0, y1));

            // End
            __lEnd.Width = gx1 - sx1;
            Canvas.SetLeft(__lEnd, sx1);
            Canvas.SetTop(__lEnd, y1);
        }
    }
}
