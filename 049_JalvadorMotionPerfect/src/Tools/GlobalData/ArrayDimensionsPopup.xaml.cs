/*
 * Hosts an ArrayDimensions editor in an editor popup and returns the result through a callback.
 * The constructor loads the initial dimension text and marks the popup modified. Pressing Enter or
 * applying calls ApplyAndClose. If the editor's Error is non-empty, the popup stays open and shows
 * that error; otherwise it invokes the callback with the validated text and the caller's
 * parameter, then closes.
 */
using System;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Tools.GlobalData
{
    /// <summary>
    /// Edit popup for array dimensions
    /// </summary>
    public partial class ArrayDimensionsPopup : EditorPopup
    {
        /// <summary>
        /// Receives the validated dimension string together with _parameter. When it is null, the
        /// popup only closes.
        /// </summary>
        private Action<string, object> _editCompleteHandler;        
        private object _parameter;

        public override string HelpKeyword
        {
            get
            {
                return "MotionPerfect";
            }
        }

        public override System.Windows.IInputElement FocusTarget
        {
            get
            {
                return __editor;
            }
        }

        public ArrayDimensionsPopup(string dimensions, Action<string, object> editCompleteHandler, object parameter)
        {
            _editCompleteHandler = editCompleteHandler;
            _parameter = parameter;

            SetDefaultLockedState(false, true);
            StaysOpen = true;

            InitializeComponent();
            __editor.Dimensions = dimensions;
            IsModified = true;
        }

        protected override void OnEnterPressed(System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = true;
            ApplyAndClose();
        }

        public override void ApplyAndClose()
        {
            string error = __editor.Error;
            if (!string.IsNullOrEmpty(error))
            {
                __content.Header.ShowErrorToolTip(error);
            }
            else
            {
                if (_editCompleteHandler != null)
                {
                    _editCompleteHandler(__editor.Dimensions, _parameter);
                }
                ForceClose(false);
            }
        }

    }
}
