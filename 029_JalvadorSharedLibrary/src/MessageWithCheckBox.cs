/*
 * A lookless control carrying a message, plus a check box's caption, checked state and tooltip,
 * all as dependency properties for its template to bind. The static constructor points
 * DefaultStyleKey at this type, so WPF looks up its default style by this type. The caption and
 * tooltip default to localized texts.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    public class MessageWithCheckBox : Control
    {
        static MessageWithCheckBox()
        {
            // _myType is already set here, because static field initializers run before the static
            // constructor body.
            DefaultStyleKeyProperty.OverrideMetadata(
                _myType,
                new FrameworkPropertyMetadata(_myType));
        }

        public MessageWithCheckBox() { }

        public MessageWithCheckBox(string messageText)
        {
            // A null argument skips SetValue, so the property stays unset locally rather than
            // holding a local null.
            if (messageText != null) { MessageText = messageText; }
        }

        #region Dependency Properties
        /// <summary>
        /// Must stay above the DependencyProperty fields, because static initializers run in
        /// textual order and each of those registrations reads it.
        /// </summary>
        private static readonly Type _myType = typeof(MessageWithCheckBox);

        public static readonly DependencyProperty MessageTextProperty =
            DependencyProperty.Register("MessageText", typeof(string), _myType);

        public string MessageText
        {
            get { return (string)GetValue(MessageTextProperty); }
            set { SetValue(MessageTextProperty, value); }

        }

        /// <summary>
        /// Localized default caption, used until a style or caller sets another.
        /// </summary>
        public static readonly DependencyProperty CheckTextProperty =
            DependencyProperty.Register(
                "CheckText", typeof(string), _myType,
                new FrameworkPropertyMetadata(Localizable.StrDoNotDisplayThatMessageInFuture));

        public string CheckText
        {
            get { return (string)GetValue(CheckTextProperty); }
            set { SetValue(CheckTextProperty, value); }

        }

        /// <summary>
        /// No metadata is given, so it defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), _myType);

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// Localized default tooltip for the check box.
        /// </summary>
        public static readonly DependencyProperty CheckToolTipTextProperty =
            DependencyProperty.Register(
                "CheckToolTipText", typeof(string), _myType,
                 new FrameworkPropertyMetadata(Localizable.StrYouCanAlwaysRe_enable___));

        public string CheckToolTipText
        {
            get { return (string)GetValue(CheckToolTipTextProperty); }
            set { SetValue(CheckToolTipTextProperty, value); }
        }
        #endregion
    }
}
