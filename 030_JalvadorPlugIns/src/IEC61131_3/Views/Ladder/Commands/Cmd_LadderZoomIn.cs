/*
 * Zoom-in command for the ladder editor, triggered by Ctrl with the numeric keypad Add key or by a
 * Ctrl wheel gesture set to the Up direction. Input that arrives with event arguments goes through
 * the overridden Execute: wheel events are passed to the editor's WheelZoomInOut with their wheel
 * data, and any other input calls ZoomIn. The plain ICommand path goes through DoExecute instead.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Themes;
using Jalvador.PlugIns.IEC61131_3.Views.Commands;

namespace Jalvador.PlugIns.IEC61131_3.Views.Ladder.Commands
{
    public class Cmd_LadderZoomIn : ControlCommand_ZoomBase
    {
        public Cmd_LadderZoomIn(JalvadorLadderEditor control)
            : base(
                control,
                Properties.Localizable.Cmd_ZoomIn,
                IconSet.ZoomIn,
                new List<InputGesture>
                    {
                        new KeyGesture(System.Windows.Input.Key.Add, ModifierKeys.Control),
                        new MouseWheelGesture(ModifierKeys.Control) { Direction = WheelDirection.Up }
                    })
        {
        }

        /// <summary>
        /// This override replaces the base forwarding, so it skips both the IsEnabled check and the
        /// error logging done by the single-argument Execute.
        /// </summary>
        public override void Execute(object parameter, InputEventArgs inputEventArgs)
        {
            JalvadorLadderEditor ladderEditor = _control as JalvadorLadderEditor;
            MouseWheelEventArgs mouseWheelEventArgs = inputEventArgs as MouseWheelEventArgs;
            if (mouseWheelEventArgs != null)
                ladderEditor.WheelZoomInOut(mouseWheelEventArgs);
            else
                ladderEditor.ZoomIn();
        }

        protected override void DoExecute()
        {
            // Zooms in only when the control is a ladder editor.
            JalvadorLadderEditor ladderEditor = _control as JalvadorLadderEditor;
            if (ladderEditor != null)
                ladderEditor.ZoomIn();
        }
    }
}
