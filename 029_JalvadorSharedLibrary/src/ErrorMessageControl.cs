/*
 * A content control that exposes an error message string as a dependency property, so the message
 * can be bound and shown by the control's style.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    public class ErrorMessageControl : ContentControl
    {
        private static Type _myType;
        public static readonly DependencyProperty ErrorMessageProperty ;

        static ErrorMessageControl()
        {
            _myType = typeof(ErrorMessageControl);
            // No default value is given, so ErrorMessage starts out null.
            ErrorMessageProperty = DependencyProperty.Register("ErrorMessage", typeof(string), _myType);            
            // WPF then looks up a theme style keyed by this type rather than the ContentControl
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(_myType));
            
        }

        public string ErrorMessage
        {
            get => (string) GetValue(ErrorMessageProperty);
            set => SetValue(ErrorMessageProperty, value);
        }

       
    }   
}
