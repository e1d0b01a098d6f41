/*
 * Draws a curved switch graphic on a canvas. Once the base class has computed the scale from the
 * data context, the context's graphic start and end, switch start and end positions and the two
 * levels are converted to canvas coordinates. The axes, the begin line, the switch shape and the
 * end line are then placed from those coordinates.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary.UIBuilder.Configuration;

namespace Jalvador.SharedLibrary.UIBuilder.View
{
    /// <summary>
    /// Interaction logic for CurveSwitchGraphic.xaml
    /// </summary>
    public partial class CurveSwitchGraphic
        : SwitchGraphicBase
    {
        #region Constructor(s)

        public CurveSwitchGraphic()
        {
            InitializeComponent();
        }
        #endregion

        protected override void Init(double width, double height)
        {
            // Passes the __graphic element's own size, not the arguments, so the scale follows
            // that element. The base Init must run first because CalculateX and CalculateY use the
            // factors it sets.
            base.Init(__graphic.Width, __graphic.Height);

            SetLinesPosition();
        }

        private void SetLinesPosition()
        {
            double startX = CalculateX(Context.GraphicStart);
            double endX = CalculateX(Context.GraphicEnd);
            double switchStartX = CalculateX(Context.SwitchStartPosition);
            double switchEndX = CalculateX(Context.SwitchEndPosition);
            double initialY = CalculateY(Context.InitialLevel);
            double endY = CalculateY(Context.EndLevel);

            //Set axes position
            __lAxisX.Width = endX - startX;
            // The X axis sits at the larger Y, which is the lower of the two levels on screen
            // because canvas Y grows downward.
            Canvas.SetTop(__lAxisX, Math.Max(initialY, endY));
            Canvas.SetLeft(__lAxisX, startX);
            __lAxisX.Visibility = Context.ShowAxes ? Visibility.Visible : Visibility.Collapsed;

            // The Y axis runs from the top down to the X axis, plus the X axis stroke, so the two
            // axes meet.
            __lAxisY.Height = Math.Max(initialY, endY) + __lAxisX.StrokeThickness;
            Canvas.SetTop(__lAxisY, 0);
            Canvas.SetLeft(__lAxisY, startX);
            __lAxisY.Visibility = Context.ShowAxes ? Visibility.Visible : Visibility.Collapsed;

            //Set B-Line position and width
            __lBegin.Width = switchStartX - startX + 1;
            Canvas.SetLeft(__lBegin, startX);
            Canvas.SetTop(__lBegin, initialY);

            //Set Switch-Line position and width
            __cSwitch.Height = Math.Abs(endY - initialY) + __lEnd.StrokeThickness;
            // The extra unit here and in the begin line's width makes neighbouring shapes overlap
            // by one unit.
            __cSwitch.Width = switchEndX - switchStartX + 1;
            Canvas.SetLeft(__cSwitch, switchStartX);
            // Top at the smaller Y, so the shape covers both levels whichever one is higher.
            Canvas.SetTop(__cSwitch, Math.Min(initialY, endY));

            //Set E-Line position and width
            __lEnd.Width = endX - switchEndX;
            Canvas.SetLeft(__lEnd, switchEndX);
            Canvas.SetTop(__lEnd, endY);
        }
    }
}
