/*
 * Shows one tooltip at a time with the given content, creating it on the first Show and reusing it
 * until Hide closes it.
 */
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.MotionPerfect.Editor.BASIC
{
    public class ToolTipPresenter : ITipPresenter
    {
        private ToolTip _toolTip;


        public void Hide()
        {
            if (_toolTip != null)
            {
                _toolTip.IsOpen = false;
                // Dropping the reference after closing means the next Show builds a fresh ToolTip.
                _toolTip = null;
            }
        }

        public void Show(object content)
        {
            if (_toolTip == null)
            {
                _toolTip = new ToolTip();
            }

            _toolTip.Content = content;
            _toolTip.IsOpen = true;
        }
    }
}
