using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Jalvador.SharedLibrary.UI;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Mode manager that keeps the started modes on a stack. The default mode lies at the bottom;
    /// a started mode is pushed on top of the current one, which is suspended until the new mode
    /// ends. Input goes to the top mode only.
    /// </summary>
    public class StackedModeManager : MouseFunctionHintProviderBase, IModeManager
    {
        readonly List<IViewMode> _stack = new List<IViewMode>();
        IViewMode _defaultMode;

        #region IModeConrol Members

        /// <summary>
        /// Pushes the mode on top of the current one and starts it. A mode already on the stack is
        /// not pushed twice: the modes above it are ended (cancelled) and it becomes current again.
        /// The result tells whether the mode is started.
        /// </summary>
        public bool StartMode(IViewMode mode, MouseButton? trackbutton = null)
        {
            if (mode == null)
                return false;

            if (_stack.Contains(mode))
            {
                EndChildModesOf(mode, true, false);
                return mode.IsStarted;
            }

            // The current mode keeps its place on the stack but gets no input until it is resumed.
            var current = CurrentMode;
            if (current != null)
                current.IsSuspended = true;

            _stack.Add(mode);
            mode.Ended -= new EventHandler(OnMode_Ended);
            mode.Ended += new EventHandler(OnMode_Ended);
            mode.PropertyChanged -= new PropertyChangedEventHandler(OnCurrentMode_PropertyChanged);
            mode.PropertyChanged += new PropertyChangedEventHandler(OnCurrentMode_PropertyChanged);
            NotifyCurrentModeChanged();

            mode.Start(trackbutton);
            return mode.IsStarted;
        }

        /// <summary>
        /// Replaces the bottom mode of the stack. Every mode on the stack is ended as cancelled, and
        /// the new default mode is started without a tracked button.
        /// </summary>
        public void SetDefaultMode(IViewMode mode)
        {
            EndModesAbove(-1, true);
            _defaultMode = mode;
            if (mode != null)
                StartMode(mode, null);
            else
                NotifyCurrentModeChanged();
        }

        /// <summary>
        /// Ends every mode started on top of the given mode, the top one first. With removeMode the
        /// given mode is also taken off the stack, without being ended (its own End calls this).
        /// The result is false when the mode is not on the stack.
        /// </summary>
        public bool EndChildModesOf(IViewMode mode, bool cancel = true, bool removeMode = false)
        {
            int index = _stack.IndexOf(mode);
            if (index < 0)
                return false;

            EndModesAbove(index, cancel);
            if (removeMode)
                Remove(index);

            ResumeTop();
            return true;
        }

        /// <summary>
        /// The topmost mode on the stack that matches, or null.
        /// </summary>
        public IViewMode FindFromTop(Func<IViewMode, bool> predicate)
        {
            for (int i = _stack.Count - 1; i >= 0; i--)
            {
                if (predicate(_stack[i]))
                    return _stack[i];
            }
            return null;
        }

        /// <summary>
        /// The topmost mode of type T on the stack, started or not.
        /// </summary>
        public T GetStackMode<T>() where T : IViewMode
        {
            var mode = FindFromTop(m => m is T);
            return mode == null ? default(T) : (T)mode;
        }

        /// <summary>
        /// The topmost started mode of type T that also matches the predicate (null: any).
        /// </summary>
        public T GetStartedMode<T>(Func<T, bool> predicate = null) where T : IViewMode
        {
            var mode = FindFromTop(m => m is T && m.IsStarted && (predicate == null || predicate((T)m)));
            return mode == null ? default(T) : (T)mode;
        }

        /// <summary>
        /// The first non-null named value that a mode on the stack gives, searched from the top
        /// or from the bottom; null when no mode gives one.
        /// </summary>
        public object GetModeNamedValue(string name, bool fromTop)
        {
            for (int n = 0; n < _stack.Count; n++)
            {
                var value = _stack[fromTop ? _stack.Count - 1 - n : n].GetNamedValue(name);
                if (value != null)
                    return value;
            }
            return null;
        }

        public IViewMode CurrentMode { get { return _stack.Count > 0 ? _stack[_stack.Count - 1] : null; } }

        #endregion

        #region Stack handling

        /// <summary>
        /// A mode that ends by itself is taken off the stack together with the modes above it; the
        /// mode below is resumed. When the default mode itself ends, it is started again, so the
        /// navigator always has a mode.
        /// </summary>
        private void OnMode_Ended(object sender, EventArgs e)
        {
            var mode = sender as IViewMode;
            int index = _stack.IndexOf(mode);
            if (index < 0)
                return;

            EndModesAbove(index, mode.IsCanceled);
            Remove(index);

            if (_stack.Count == 0 && _defaultMode != null)
                StartMode(_defaultMode, null);
            else
                ResumeTop();
        }

        /// <summary>
        /// Ends the modes above the index, top first. Each one is taken off the stack before it is
        /// ended, so its Ended event finds nothing more to do.
        /// </summary>
        private void EndModesAbove(int index, bool cancel)
        {
            while (_stack.Count > index + 1)
            {
                var top = _stack[_stack.Count - 1];
                Remove(_stack.Count - 1);
                top.End(cancel);
            }
        }

        private void Remove(int index)
        {
            var mode = _stack[index];
            _stack.RemoveAt(index);
            mode.Ended -= new EventHandler(OnMode_Ended);
            mode.PropertyChanged -= new PropertyChangedEventHandler(OnCurrentMode_PropertyChanged);
            NotifyCurrentModeChanged();
        }

        private void ResumeTop()
        {
            var current = CurrentMode;
            if (current != null)
                current.IsSuspended = false;
        }

        private void NotifyCurrentModeChanged()
        {
            // All hints are raised again because each one comes from the current mode.
            NotifyPropertyChanged("CurrentMode");
            NotifyPropertyChanged("LMBHint");
            NotifyPropertyChanged("RMBHint");
            NotifyPropertyChanged("MMBHint");
        }

        private void OnCurrentMode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only hint changes of the top mode are forwarded; suspended modes are not shown.
            if (sender != CurrentMode)
                return;

            switch (e.PropertyName)
            {
                case "LMBHint":
                case "RMBHint":
                case "MMBHint":
                    NotifyPropertyChanged(e.PropertyName);
                    break;
            }
        }

        #endregion

        #region Event forwarding

        public void OnMouseDown(MouseButtonEventArgs e)
        {
            if (CurrentMode != null) CurrentMode.OnMouseDown(e);
        }

        public void OnMouseUp(MouseButtonEventArgs e)
        {
            if (CurrentMode != null) CurrentMode.OnMouseUp(e);
        }

        public void OnMouseMove(MouseEventArgs e)
        {
            if (CurrentMode != null) CurrentMode.OnMouseMove(e);
        }

        public void OnMouseWheel(MouseWheelEventArgs e)
        {
            if (CurrentMode != null) CurrentMode.OnMouseWheel(e);
        }

        public void OnKeyDown(KeyEventArgs e)
        {
            if (CurrentMode != null) CurrentMode.OnKeyDown(e);
        }

        public void OnKeyUp(KeyEventArgs e)
        {
            if (CurrentMode != null) CurrentMode.OnKeyUp(e);
        }

        public void OnLostMouseCapture(MouseEventArgs e)
        {
            if (CurrentMode != null) CurrentMode.OnLostMouseCapture(e);
        }

        public override string LMBHint
        {
            // A missing mode or a null mode hint falls back to the default hint.
            get { return (CurrentMode == null ? null : CurrentMode.LMBHint) ?? DefaultLMBHint; }
        }

        public override string RMBHint
        {
            get { return (CurrentMode == null ? null : CurrentMode.RMBHint) ?? DefaultRMBHint; }
        }

        public override string MMBHint
        {
            get { return (CurrentMode == null ? null : CurrentMode.MMBHint) ?? DefaultMMBHint; }
        }
        #endregion
    }
}
