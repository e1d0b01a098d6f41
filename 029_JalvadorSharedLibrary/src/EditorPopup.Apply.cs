using System.Windows;
using System.Windows.Input;

namespace Jalvador.SharedLibrary
{
    public partial class EditorPopup
    {
        /// <summary>
        /// The element that gets keyboard focus when the popup opens; by default the popup's
        /// content. Editors name their own first field.
        /// </summary>
        public virtual IInputElement FocusTarget
        {
            get { return Child as IInputElement; }
        }

        /// <summary>
        /// Enter confirms the editor: the edit is applied and the popup closes. Nothing happens
        /// while Enter, Escape and Cancel are suspended.
        /// </summary>
        protected virtual void OnEnterPressed(KeyEventArgs e)
        {
            if (SuspendEnterEscapeOrCancel) return;
            ApplyAndClose();
            // Reported as closed by key only when the editor really closed.
            if (!IsOpen) _isClosedByKey = true;
            e.Handled = true;
        }

        /// <summary>
        /// Applies the edit and closes the popup. This editor has nothing of its own to apply, so
        /// it only closes; editors apply their values first and stay open while they are invalid.
        /// </summary>
        public virtual void ApplyAndClose()
        {
            ForceClose(false);
        }
    }
}
