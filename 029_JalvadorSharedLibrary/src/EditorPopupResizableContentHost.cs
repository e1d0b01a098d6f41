/*
 * Extends EditorPopupContentHost with resizing by thumbs in the control template. OnApplyTemplate
 * attaches one DragDelta handler to each of PART_ThumbWE, PART_ThumbNS and PART_Thumb_NWSE that
 * the template contains. The handler picks the axis from the dragged thumb's Cursor and sets Width
 * or Height within the Min and Max limits.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Jalvador.SharedLibrary
{
    [TemplatePart(Name = "PART_Header", Type = typeof(EditorPopupHeader))]
    public class EditorPopupResizableContentHost : EditorPopupContentHost
    {
        /// <summary>
        /// This type has its own default style key, so the theme needs a style for this type, where
        /// the resize thumb parts are declared.
        /// </summary>
        static EditorPopupResizableContentHost()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(EditorPopupResizableContentHost), new FrameworkPropertyMetadata(typeof(EditorPopupResizableContentHost)));
            HeaderedContentControl.HeaderProperty.OverrideMetadata(typeof(EditorPopupResizableContentHost), new FrameworkPropertyMetadata(null));
        }

        /// <summary>
        /// The thumb's Cursor selects the axis: SizeWE changes width, SizeNS changes height and
        /// SizeNWSE changes both. A thumb with any other cursor changes nothing.
        /// </summary>
        private void ThumbDragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            System.Windows.Controls.Primitives.Thumb thumb = sender as System.Windows.Controls.Primitives.Thumb;

            EditorPopupResizableContentHost dialog = this;

            if (dialog != null)
            {
                if (thumb.Cursor == Cursors.SizeWE || thumb.Cursor == Cursors.SizeNWSE)
                {
                    // The new width is the current width plus the drag change, raised to MinWidth
                    // and then capped at MaxWidth. With ActualWidth 300, a change of -120 and
                    // MinWidth 200, the result is 200; a change of +50 gives 350 unless MaxWidth
                    // is lower.
                    double w = Math.Max(dialog.ActualWidth + e.HorizontalChange, dialog.MinWidth);
                    if (w > dialog.MaxWidth)
                    {
                        w = dialog.MaxWidth;
                    }
                    dialog.Width = w;
                }

                if (thumb.Cursor == Cursors.SizeNS || thumb.Cursor == Cursors.SizeNWSE)
                {
                    // Height follows the same rule with MinHeight and MaxHeight.
                    double h = Math.Max(dialog.ActualHeight + e.VerticalChange, dialog.MinHeight);
                    if (h > dialog.MaxHeight)
                    {
                        h = dialog.MaxHeight;
                    }
                    dialog.Height = h;
                }
            }
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each part is optional: a missing part or one that is not a Thumb is skipped. All
            // three thumbs share ThumbDragDelta.
            var thumb = this.GetTemplateChild("PART_ThumbWE") as System.Windows.Controls.Primitives.Thumb;
            if (thumb != null)
            {
                thumb.DragDelta += this.ThumbDragDelta;
            }

            thumb = this.GetTemplateChild("PART_ThumbNS") as System.Windows.Controls.Primitives.Thumb;
            if (thumb != null)
            {
                thumb.DragDelta += this.ThumbDragDelta;
            }

            thumb = this.GetTemplateChild("PART_Thumb_NWSE") as System.Windows.Controls.Primitives.Thumb;
            if (thumb != null)
            {
                thumb.DragDelta += this.ThumbDragDelta;
            }
        }
    }
}
