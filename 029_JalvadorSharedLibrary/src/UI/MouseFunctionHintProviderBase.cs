/*
 * Base for objects exposing hint texts for the left, right and middle mouse buttons. The current
 * hints are left to subclasses, and the defaults are stored here. Each default setter also
 * announces the matching current hint, so bindings to that hint re-read it.
 */
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary.UI
{
    public abstract class MouseFunctionHintProviderBase : NotifyPropertyChangedBase, IMouseFunctionHintProvider
    {
        private string _defaultLMBHint;
        private string _defaultRMBHint;
        private string _defaultMMBHint;

        public abstract string LMBHint { get; }
        public abstract string RMBHint { get; }
        public abstract string MMBHint { get; }

        #region Properties

        public string DefaultLMBHint
        {
            get { return _defaultLMBHint; }
            // Setting an equal value raises no notifications. A change raises two: one for the
            // default and one for the current hint.
            set { if (_defaultLMBHint != value) { _defaultLMBHint = value; NotifyPropertyChanged(nameof(DefaultLMBHint)); NotifyPropertyChanged(nameof(LMBHint)); } }
        }

        public string DefaultRMBHint
        {
            get { return _defaultRMBHint; }
            set { if (_defaultRMBHint != value) { _defaultRMBHint = value; NotifyPropertyChanged(nameof(DefaultRMBHint)); NotifyPropertyChanged(nameof(RMBHint)); } }
        }

        public string DefaultMMBHint
        {
            get { return _defaultMMBHint; }
            set { if (_defaultMMBHint != value) { _defaultMMBHint = value; NotifyPropertyChanged(nameof(DefaultMMBHint)); NotifyPropertyChanged(nameof(MMBHint)); } }
        }
        #endregion
    }
}
