using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A page (a user control) whose elements report their binding validation errors to it. The element styles of the
    /// pages (and of the dictionaries they use) wire GotKeyboardFocus, LostKeyboardFocus,
    /// PreviewMouseDown and Validation.Error to the handlers below. The page keeps one message per
    /// element that has an error and shows in <see cref="Error"/> the message of the element the
    /// user works on, or else the first one kept; null when no element has an error.
    /// </summary>
    public class PageWithErrorSupport : UserControl
    {
        public static readonly DependencyProperty ErrorProperty =
            DependencyProperty.Register("Error", typeof(string), typeof(PageWithErrorSupport), new PropertyMetadata(null));

        private readonly Dictionary<object, string> _errors = new Dictionary<object, string>();
        private object _currentElement;

        public string Error
        {
            get { return (string)GetValue(ErrorProperty); }
            private set { SetValue(ErrorProperty, value); }
        }

        public bool HasErrors
        {
            get { return _errors.Count > 0; }
        }

        public void ElementGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _currentElement = sender;
            UpdateError();
        }

        public void ElementLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (_currentElement == sender)
            {
                _currentElement = null;
                UpdateError();
            }
        }

        public void ElementPreviewMouseDown(object sender, MouseEventArgs e)
        {
            _currentElement = sender;
            UpdateError();
        }

        public void OnValidationError(object sender, ValidationErrorEventArgs e)
        {
            DependencyObject element = sender as DependencyObject;
            if (element != null && Validation.GetHasError(element))
            {
                // The element's first error is the one shown, as its tooltip would show it.
                _errors[sender] = Validation.GetErrors(element).First().ErrorContent?.ToString();
            }
            else
            {
                _errors.Remove(sender);
            }
            UpdateError();
        }

        private void UpdateError()
        {
            string error;
            if (_currentElement == null || !_errors.TryGetValue(_currentElement, out error))
            {
                error = _errors.Values.FirstOrDefault();
            }
            Error = error;
        }
    }
}
