/*
 * A user control that shows a text message on the debug-step line background, which is applied
 * once the control has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor
{
    /// <summary>
    /// Interaction logic for WaitOperationMessage.xaml
    /// </summary>
    public partial class WaitOperationMessage : UserControl
    {
        public WaitOperationMessage()
        {
            this.Loaded += (s, a) =>
            {
                __body.Background = LineBackgroundDecorator.s_colorLineDebugStep.Background.GetBrush(null);
            };
            InitializeComponent();
        }

        public void SetText(string text)
        {
            // Does nothing while the text element has not been created.
            if (__text != null)
                __text.Text = text;
        }
    }
}
