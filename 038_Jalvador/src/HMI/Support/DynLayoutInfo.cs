/*
 * Keeps a control at the same proportional position inside its parent as the parent is resized,
 * without changing the control's size. For each axis, the constructor records the anchored edge as
 * a fraction of the parent size, or the centre when both edges are anchored. DoLayout multiplies
 * that fraction by a new parent size and moves the control so the same edge or centre lands there.
 * An axis with no anchor bits is left untouched.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Jalvador.HMI.Support
{
    class DynLayoutInfo
    {
        public readonly AnchorStyles Anchor;
        /// <summary>
        /// These fractions stay 0 for an unanchored axis, and DoLayout then skips that axis.
        /// </summary>
        public readonly float NormalizedOffsetX;
        public readonly float NormalizedOffsetY;
        public readonly Control Target;

        public DynLayoutInfo(AnchorStyles anchor, Control target, Size parentSize)
        {
            Anchor = anchor;
            Target = target;

            // The same variable serves both axes, and each axis overwrites it before use.
            float offset = 0;
            Rectangle rc = target.Bounds;

            var test = Anchor & (AnchorStyles.Left | AnchorStyles.Right);
            if ((test) != 0)
            {
                // use horizontal positioning
                switch (test)
                {
                    case AnchorStyles.Left: offset = rc.Left; break;
                    case AnchorStyles.Right: offset = rc.Right; break;
                    // This is the centre, computed with integer division: Left 40 and Width 21
                    // give 40 + 10 = 50.
                    case AnchorStyles.Left | AnchorStyles.Right: offset = rc.Left + rc.Width / 2; break;
                }

                // For example, Left 50 in a 200-wide parent gives 0.25.
                NormalizedOffsetX = offset / parentSize.Width;
            }

            test = Anchor & (AnchorStyles.Top | AnchorStyles.Bottom);
            if ((test) != 0)
            {
                // use vertical positioning
                switch (test)
                {
                    case AnchorStyles.Top | AnchorStyles.Bottom: offset = rc.Top + (rc.Height / 2); break;
                    case AnchorStyles.Top: offset = rc.Top; break;
                    case AnchorStyles.Bottom: offset = rc.Bottom; break;
                }

                NormalizedOffsetY = offset / parentSize.Height;
            }
        }

        public void DoLayout(Size parentSize)
        {
            // Bounds is copied so that only X and Y change, which keeps the size as it was.
            Rectangle rc = Target.Bounds;

            var test = Anchor & (AnchorStyles.Left | AnchorStyles.Right);
            if (test != 0)
            {
                // use horizontal positioning
                switch (test)
                {
                    // Adding 0.5 before the cast rounds non-negative values to the nearest pixel:
                    // 0.25 × 400 gives 100.
                    case AnchorStyles.Left: rc.X = (int)(parentSize.Width * NormalizedOffsetX + 0.5f); break;
                    // Subtracting the width puts the right edge on the point. For example, Right
                    // 150 of 200 gives 0.75, which becomes 300 − Width at width 400.
                    case AnchorStyles.Right: rc.X = (int)(parentSize.Width * NormalizedOffsetX + 0.5f) - rc.Width; break;
                    case AnchorStyles.Left | AnchorStyles.Right: rc.X = (int)(parentSize.Width * NormalizedOffsetX + 0.5f) - rc.Width / 2; break;
                }
            }

            test = Anchor & (AnchorStyles.Top | AnchorStyles.Bottom);
            if (test != 0)
            {
                // use vertical positioning
                switch (test)
                {
                    case AnchorStyles.Top | AnchorStyles.Bottom: rc.Y = (int)(parentSize.Height * NormalizedOffsetY + 0.5f) - (rc.Height / 2); break;
                    case AnchorStyles.Top: rc.Y = (int)(parentSize.Height * NormalizedOffsetY + 0.5f); break;
                    case AnchorStyles.Bottom: rc.Y = (int)(parentSize.Height * NormalizedOffsetY + 0.5f) - rc.Height; break;
                }
            }

            // One assignment applies the move, so the control is repositioned once per call.
            Target.Bounds = rc;
        }
    }
}
