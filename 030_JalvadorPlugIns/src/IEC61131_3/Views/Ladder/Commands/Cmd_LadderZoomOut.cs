/*
 * Zoom-out command for the ladder editor, triggered by Ctrl with the numeric keypad Subtract key
 * or by a Ctrl wheel gesture set to the Down direction. Input that carries event arguments is
 * handled by the overridden Execute, which passes wheel events to WheelZoomInOut with their data
 * and calls ZoomOut for any other input. The plain ICommand path goes through DoExecute instead.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Themes;
using Jalvador.PlugIns.IEC61131_3.Views.Commands;

namespace Jalvador.PlugIns.IEC61131_3.Views.Ladder.Commands
{
    public class Cmd_LadderZoomOut : ControlCommand_ZoomBase
    {
        public Cmd_LadderZoomOut(JalvadorLadderEditor control)
            : base(
                control,
                Properties.Localizable.Cmd_ZoomOut,
                IconSet.ZoomOut,
                new List<InputGesture>
                    {
                        new KeyGesture(System.Windows.Input.Key.Subtract, ModifierKeys.Control),
                        new MouseWheelGesture(ModifierKeys.Control) { Direction = WheelDirection.Down }
                    })
        {
        }

        /// <summary>
        /// Bypasses the base single-argument Execute, so neither the IsEnabled check nor the error
        /// logging applies on this path.
        /// </summary>
        public override void Execute(object parameter, InputEventArgs inputEventArgs)
        {
            JalvadorLadderEditor ladderEditor = _control as JalvadorLadderEditor;
            MouseWheelEventArgs mouseWheelEventArgs = inputEventArgs as MouseWheelEventArgs;
            if (mouseWheelEventArgs != null)
                ladderEditor.WheelZoomInOut(mouseWheelEventArgs);
            else
                ladderEditor.ZoomOut();
        }

        protected override void DoExecute()
        {
            // Zooms out only when the control is a ladder editor.
            JalvadorLadderEditor ladderEditor = _control as JalvadorLadderEditor;
            if (ladderEditor != null)
                ladderEditor.ZoomOut();
        }
    }
}
