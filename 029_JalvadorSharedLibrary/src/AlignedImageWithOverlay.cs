/*
 * Extends AlignedImage so that, after the base image is drawn, up to two extra images are painted
 * on top of it. Each extra image is pinned to a corner of the control's render area. Every overlay
 * property is registered with AffectsRender, so changing a source, a corner or a visibility flag
 * invalidates the visual, and OnRender then repeats the whole sequence. OnRender checks each
 * overlay's visibility and source, sizes it with the base class's GetLogicalSize and hands it to
 * RenderOverlay, which moves the rectangle to the chosen corner before drawing. AutoGrey and the
 * control's enabled state together decide whether the shared grey effect is applied.
 */
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Media;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    public class AlignedImageWithOverlay : AlignedImage
    {
        // Using a DependencyProperty as the backing store for OverlaySource.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty OverlaySourceProperty =
            DependencyProperty.Register("OverlaySource", typeof(ImageSource), typeof(AlignedImageWithOverlay),
            new FrameworkPropertyMetadata(
                null, FrameworkPropertyMetadataOptions.AffectsRender));

        // Using a DependencyProperty as the backing store for SecondOverlaySource.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SecondOverlaySourceProperty =
            DependencyProperty.Register("SecondOverlaySource", typeof(ImageSource), typeof(AlignedImageWithOverlay),
            new FrameworkPropertyMetadata(
                null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Corner for the first overlay. It defaults to bottom right while the second overlay
        /// defaults to top left, so two overlays left at their defaults sit in opposite corners.
        /// </summary>
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register("Position", typeof(OverlayPosition), typeof(AlignedImageWithOverlay),
            new FrameworkPropertyMetadata(
                OverlayPosition.BottomRight, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty SecondOverlayPositionProperty =
            DependencyProperty.Register("SecondOverlayPosition", typeof(OverlayPosition), typeof(AlignedImageWithOverlay),
            new FrameworkPropertyMetadata(
                OverlayPosition.TopLeft, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// When false, OnRender skips the first overlay even if OverlaySource is set; the image
        /// source itself is kept.
        /// </summary>
        public static readonly DependencyProperty OverlayVisibleProperty =
            DependencyProperty.Register("OverlayVisible", typeof(bool), typeof(AlignedImageWithOverlay),
            new FrameworkPropertyMetadata(
                true, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty SecondOverlayVisibleProperty =
            DependencyProperty.Register("SecondOverlayVisible", typeof(bool), typeof(AlignedImageWithOverlay),
            new FrameworkPropertyMetadata(
                true, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Unlike the other properties this one has a change callback, so toggling AutoGrey
        /// reapplies or clears the grey effect at once.
        /// </summary>
        public static readonly DependencyProperty AutoGreyProperty =
                 DependencyProperty.Register("AutoGrey", typeof(bool), typeof(AlignedImageWithOverlay),
                 new FrameworkPropertyMetadata(
                     BoxedBool.False, FrameworkPropertyMetadataOptions.AffectsRender, OnAutoGray_Changed));


        public ImageSource OverlaySource
        {
            get { return (ImageSource)GetValue(OverlaySourceProperty); }
            set { SetValue(OverlaySourceProperty, value); }
        }

        public ImageSource SecondOverlaySource
        {
            get { return (ImageSource)GetValue(SecondOverlaySourceProperty); }
            set { SetValue(SecondOverlaySourceProperty, value); }
        }

        public OverlayPosition Position
        {
            get { return (OverlayPosition)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }
  
        public OverlayPosition SecondOverlayPosition
        {
            get { return (OverlayPosition)GetValue(SecondOverlayPositionProperty); }
            set { SetValue(SecondOverlayPositionProperty, value); }
        }

        public bool OverlayVisible
        {
            get { return (bool)GetValue(OverlayVisibleProperty); }
            set { SetValue(OverlayVisibleProperty, value); }
        }
        public bool SecondOverlayVisible
        {
            get { return (bool)GetValue(SecondOverlayVisibleProperty); }
            set { SetValue(SecondOverlayVisibleProperty, value); }
        }

        private static void OnAutoGray_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AlignedImageWithOverlay)d).UpdateGrayEffect();
        }

        /// <summary>
        /// The grey effect is set only when AutoGrey is on and the control is disabled. Every other
        /// combination sets Effect to null, which also removes any effect assigned to this control
        /// elsewhere.
        /// </summary>
        void UpdateGrayEffect()
        {
            Effect = (AutoGrey && !IsEnabled ? GrayEffect.IconGreyEffect : null);
        }

        public bool AutoGrey
        {
            get { return (bool)GetValue(AutoGreyProperty); }
            set { SetValue(AutoGreyProperty, value); }
        }

        /// <summary>
        /// Re-evaluates the grey effect on each enable or disable change, but only while AutoGrey
        /// is true. When AutoGrey is turned off, its property callback has already cleared the
        /// effect, so nothing is needed here.
        /// </summary>
        public AlignedImageWithOverlay()
        {
            IsEnabledChanged += (s, e)=>
            {
                if (AutoGrey) UpdateGrayEffect();
            };
        }

        protected override void OnRender(DrawingContext dc)
        {
            // The base image is drawn first so the overlays are painted over it. The first overlay
            // is drawn before the second, so where they overlap the second one is on top.
            base.OnRender(dc);
            if (OverlayVisible)
            {
                var overlay = OverlaySource;
                if (overlay != null)
                {
                    // The rectangle starts at (0,0), the top-left corner, and RenderOverlay shifts
                    // it from there.
                    Rect rectOverlay = new Rect {Size =  GetLogicalSize(overlay.Width, overlay.Height)};
                    // Draw overlay image
                    RenderOverlay(overlay, rectOverlay, Position, dc);
                }
            }

            if (SecondOverlayVisible)
            {
                var overlay2 = SecondOverlaySource;
                if (overlay2 != null)
                {
                    Rect rectOverlay2 = new Rect { Size = GetLogicalSize(overlay2.Width, overlay2.Height) };
                    RenderOverlay(overlay2, rectOverlay2, SecondOverlayPosition, dc);
                }
            }
        }


        private void RenderOverlay(ImageSource overlay, Rect rectOverlay, OverlayPosition layout, DrawingContext dc)
        {

            if (overlay != null)
            {
                // The enum values work as bit flags: 16 marks the bottom edge and 1 the right
                // edge, so BottomRight (17) passes both tests. For example, with a render height
                // of 100 and an overlay height of 20, Y becomes 80.
                if ((layout & OverlayPosition.BottomLeft) != 0)
                    rectOverlay.Y = rectOverlay.Y + (RenderSize.Height - rectOverlay.Height);
                if ((layout & OverlayPosition.TopRight) != 0)
                    rectOverlay.X = rectOverlay.X + (RenderSize.Width - rectOverlay.Width);

                // Location is passed through the base class's GetPixelOffset before drawing. Only
                // the location changes; the size stays the logical size computed in OnRender.
                rectOverlay.Location = GetPixelOffset(this, rectOverlay.Location);

                dc.DrawImage(overlay, rectOverlay);

            }
        }

        /// <summary>
        /// Built from two independent bits, so TopLeft (0) triggers neither shift in RenderOverlay.
        /// </summary>
        public enum OverlayPosition : byte
        {
            TopLeft = 0,
            TopRight = 1,
            BottomLeft = 16,
            BottomRight = 17
        }


    }

}
