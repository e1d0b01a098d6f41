/*
 * Keeps a single current view mode, passes mouse and keyboard input to it, and exposes its
 * mouse-button hints, falling back to the base class defaults. StartMode unsubscribes from and
 * ends the outgoing mode, then subscribes to and starts the new one. Hint changes raised by the
 * mode are raised again by the manager, so bindings to the manager stay current. Each forwarding
 * method does nothing when no mode is set.
 */
using System.Windows;
using System.Windows.Input;
using Jalvador.SharedLibrary.UI;

namespace Jalvador.SharedLibrary
{
    public class SimpleModeManager : MouseFunctionHintProviderBase, IModeManager
    {
        IViewMode _currentMode;

        #region IModeConrol Members

        /// <summary>
        /// Passing the mode that is already current does nothing, and passing null ends the current
        /// mode and leaves none. The result is true in every case.
        /// </summary>
        public bool StartMode(IViewMode mode, MouseButton? trackbutton)
        {
            if (_currentMode != mode)
            {
                if (_currentMode != null)
                {
                    // Unsubscribing before End(false) keeps hint changes raised by the outgoing
                    // mode from reaching the manager.
                    _currentMode.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnCurrentMode_PropertyChanged);
                    _currentMode.End(false);
                }

                _currentMode = mode;
                // Notifications are raised after the switch but before Start, so listeners already
                // read the new mode's hints, or the defaults when the mode is null.
                NotifyPropertyChanged("CurrentMode");
                NotifyPropertyChanged("LMBHint");
                NotifyPropertyChanged("RMBHint");
                NotifyPropertyChanged("MMBHint");

                if (_currentMode != null)
                {
                    // Removing the handler before adding it ensures it is attached only once, even
                    // if this mode was subscribed before.
                    _currentMode.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnCurrentMode_PropertyChanged);
                    _currentMode.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnCurrentMode_PropertyChanged);
                    _currentMode.Start(trackbutton);
                }
            }

            return true;
        }

        /// <summary>
        /// Only the three hint names are relayed; the mode's other property changes are ignored.
        /// </summary>
        private void OnCurrentMode_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "LMBHint":
                    NotifyPropertyChanged("LMBHint");
                    break;

                case "RMBHint":
                    NotifyPropertyChanged("RMBHint");
                    break;

                case "MMBHint":
                    NotifyPropertyChanged("MMBHint");
                    break;
            }
        }


        public IViewMode CurrentMode { get { return _currentMode; } }

        #endregion

        #region Event forwarding

        public void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_currentMode != null) _currentMode.OnMouseDown(e);
        }

        public void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_currentMode != null) _currentMode.OnMouseUp(e);
        }

        public void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            if (_currentMode != null) _currentMode.OnMouseMove(e);
        }

        public void OnMouseWheel(System.Windows.Input.MouseWheelEventArgs e)
        {
            if (_currentMode != null) _currentMode.OnMouseWheel(e);
        }

        public void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (_currentMode != null) _currentMode.OnKeyDown(e);
        }

        public void OnKeyUp(System.Windows.Input.KeyEventArgs e)
        {
            if (_currentMode != null) _currentMode.OnKeyUp(e);
        }

        public void OnLostMouseCapture(System.Windows.Input.MouseEventArgs e)
        {
            if (_currentMode != null) _currentMode.OnLostMouseCapture(e);
        }

        public override string LMBHint
        {
            // Uses the mode's hint when it is non-null, otherwise the default. For example, a mode
            // returning null for LMBHint shows DefaultLMBHint.
            get { return (_currentMode == null ? null : _currentMode.LMBHint) ?? DefaultLMBHint; }
        }

        public override string RMBHint
        {
            get { return (_currentMode == null ? null : _currentMode.RMBHint) ?? DefaultRMBHint; }
        }

        public override string MMBHint
        {
            get { return (_currentMode == null ? null : _currentMode.MMBHint) ?? DefaultMMBHint; }
        }
        #endregion
    }
}
