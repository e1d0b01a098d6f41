using System;
using System.Linq;
using System.Windows.Input;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A chord: the modifiers held while the keys are pressed one after the other, for example
    /// Ctrl+K then O. Another key, a missing modifier or a pause of more than a second starts
    /// over.
    /// </summary>
    public class MultiKeyGesture : InputGesture
    {
        private static readonly TimeSpan s_maxDelay = TimeSpan.FromSeconds(1);
        private readonly Key[] _keys;
        private int _index;
        private DateTime _lastKeyPress;

        public MultiKeyGesture(Key[] keys, ModifierKeys modifiers)
        {
            if (keys == null || keys.Length == 0)
                throw new ArgumentException(nameof(keys));
            _keys = keys.ToArray();
            Modifiers = modifiers;
        }

        public ModifierKeys Modifiers { get; private set; }

        public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
        {
            var args = inputEventArgs as KeyEventArgs;
            if (args == null || args.IsRepeat)
                return false;
            Key key = args.Key == Key.System ? args.SystemKey : args.Key;
            if (key == Key.LeftCtrl || key == Key.RightCtrl || key == Key.LeftAlt || key == Key.RightAlt
                || key == Key.LeftShift || key == Key.RightShift)
                return false;
            var now = DateTime.Now;
            if (_index > 0 && now - _lastKeyPress > s_maxDelay)
                _index = 0;
            if (Keyboard.Modifiers != Modifiers || key != _keys[_index])
            {
                _index = 0;
                return false;
            }
            _lastKeyPress = now;
            _index++;
            if (_index < _keys.Length)
            {
                // the chord goes on: the key is taken so it does nothing else
                args.Handled = true;
                return false;
            }
            _index = 0;
            return true;
        }
    }
}
