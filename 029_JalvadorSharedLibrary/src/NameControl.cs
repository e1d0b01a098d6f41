/*
 * Defines a templated control for editing a name and checking it. A caller-supplied checker
 * delegate turns the current name into an error string or null. ValidateName runs whenever the
 * name or the checker changes and once the template is applied. It caches the last checked name so
 * the checker is not called again for an unchanged name. It also tracks whether the name has moved
 * away from its starting value. Errors are exposed through the read-only NameError property and
 * through IDataErrorInfo for WPF validation.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Jalvador.SharedLibrary.Properties;
using System.Windows.Controls;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Of these parts, the code only looks up PART_NameTextBox, in OnApplyTemplate and
    /// FocusNameEdit.
    /// </summary>
    [TemplatePart(Name = "PART_NameTextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_ErrorInline", Type = typeof(TextBox))]
    [TemplatePart(Name = "Part_Footer", Type = typeof(ContentControl))]
    [TemplatePart(Name = "Part_Header", Type = typeof(Button))]
    [TemplatePart(Name = "Part_ButtonOk", Type = typeof(Button))]
    public class NameControl : HeaderedContentControl, System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// The delegate returns an error message for an invalid name, or null when the name is
        /// acceptable.
        /// </summary>
        public delegate string NameCheckerDelegate(object sender, string name);

        public static readonly DependencyProperty NameCheckerProperty =
            DependencyProperty.Register("NameChecker", typeof(NameCheckerDelegate), typeof (NameControl), new PropertyMetadata(null, OnNameChecker_Changed));
        public NameCheckerDelegate NameChecker
        {
            get { return (NameCheckerDelegate)GetValue(NameCheckerProperty); }
            set { SetValue(NameCheckerProperty, value); }
        }
        /// <summary>
        /// Swapping the checker re-runs validation. The new checker is consulted only if the
        /// current name differs from the last one checked.
        /// </summary>
        static void OnNameChecker_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dlg = (d as NameControl);
            dlg.ValidateName();
        }

        /// <summary>
        /// Binds two-way by default, so edits flow back to the bound source. Every change re-runs
        /// ValidateName.
        /// </summary>
        public static readonly DependencyProperty ItemNameProperty =
            DependencyProperty.Register("ItemName", typeof(string), typeof (NameControl), new FrameworkPropertyMetadata((string) null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnItemName_PropertryChanged));
        public string ItemName
        {
            get { return (string)GetValue(ItemNameProperty); }
            set { SetValue(ItemNameProperty, value); }
        }
        static void OnItemName_PropertryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dlg = (d as NameControl);
            dlg.ValidateName();
        }

        /// <summary>
        /// The default label is the localized "name" string.
        /// </summary>
        public static readonly DependencyProperty ItemTitleProperty =
            DependencyProperty.Register("ItemTitle", typeof(object), typeof (NameControl), new PropertyMetadata(Localizable.StrName));
        [Bindable(true), Category("Content"), Localizability(LocalizationCategory.Label)]
        public object ItemTitle
        {
            get { return GetValue(ItemTitleProperty); }
            set { SetValue(ItemTitleProperty, value); }
        }

        public static readonly DependencyProperty FooterProperty =
            DependencyProperty.Register("Footer", typeof(object), typeof (NameControl), new PropertyMetadata(null));
        [Bindable(true), Category("Content"), Localizability(LocalizationCategory.Label)]
        public object Footer
        {
            get { return GetValue(FooterProperty); }
            set { SetValue(FooterProperty, value); }
        }

        public static readonly DependencyProperty CharacterCasingProperty =
            DependencyProperty.Register("CharacterCasing", typeof(CharacterCasing), typeof (NameControl), new PropertyMetadata(CharacterCasing.Upper, OnCharacterCasing_Changed));
        [Bindable(true)]
        public System.Windows.Controls.CharacterCasing CharacterCasing
        {
            get { return (CharacterCasing) GetValue(CharacterCasingProperty); }
            set { SetValue(CharacterCasingProperty, value); }
        }

        /// <summary>
        /// Only a switch to Upper rewrites the existing text. For example, "abc" becomes "ABC", and
        /// that assignment itself triggers ValidateName through the ItemName callback. Switching to
        /// Lower or Normal leaves the current text unchanged.
        /// </summary>
        static void OnCharacterCasing_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dlg = (NameControl) d;
            if (((System.Windows.Controls.CharacterCasing)e.NewValue == System.Windows.Controls.CharacterCasing.Upper) && dlg.ItemName != null)
                dlg.ItemName = dlg.ItemName.ToUpper();
        }

        /// <summary>
        /// Registered as read-only, so only this class can set it; ValidateName is the only place
        /// that does.
        /// </summary>
        public static readonly DependencyPropertyKey NameErrorPropertyKey = DependencyProperty.RegisterReadOnly("NameError", typeof(string), typeof(NameControl), new PropertyMetadata(null));
        public static readonly DependencyProperty NameErrorProperty = NameErrorPropertyKey.DependencyProperty;
        public string NameError
        {
            get { return (string)GetValue(NameErrorProperty); }
            private set { SetValue(NameErrorPropertyKey, value); }
        }

        /// <summary>
        /// NameControl's own code never reads this flag. NameDialogNew shares it through AddOwner
        /// and uses it to decide whether to show a tooltip.
        /// </summary>
        public static readonly DependencyProperty ErrorAsToolTipProperty =
            DependencyProperty.Register("ErrorAsToolTip", typeof(bool), typeof (NameControl), new PropertyMetadata(BoxedBool.False));
        public bool ErrorAsToolTip
        {
            get { return (bool)GetValue(ErrorAsToolTipProperty); }
            set { SetValue(ErrorAsToolTipProperty, value); }
        }


        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof (NameControl), new PropertyMetadata(BoxedBool.False));
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value);}
        }

        /// <summary>
        /// Two-way by default so the bound source learns when the name differs from the one
        /// captured at start.
        /// </summary>
        public static readonly DependencyProperty IsModifiedProperty =
            DependencyProperty.Register("IsModified", typeof(bool), typeof (NameControl), new FrameworkPropertyMetadata(BoxedBool.False, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public bool IsModified
        {
            get { return (bool)GetValue(IsModifiedProperty); }
            set { SetValue(IsModifiedProperty, value);}
        }

        /// <summary>
        /// Holds a GUID string that is new each time the process runs. It serves as a "nothing
        /// checked yet" marker, so the first check, and the first one after InvalidateErrorCheck,
        /// always calls the checker.
        /// </summary>
        static string s_uniqueString;
        string _lastCheckedName = s_uniqueString;
        string _lastError;
        /// <summary>
        /// Counts ValidateName calls; zero marks the call that captures the starting name.
        /// </summary>
        int    _changes;

        string _originalItemName;

        public NameControl()
        {}

        /// <summary>
        /// Overrides the default style key so the theme style defined for NameControl is applied,
        /// not the one for HeaderedContentControl.
        /// </summary>
        static NameControl()
        {
            s_uniqueString = System.Guid.NewGuid().ToString();
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NameControl), new FrameworkPropertyMetadata(typeof(NameControl)));
        }

        public class NameTextKeyEventArgs : EventArgs
        {
            internal NameTextKeyEventArgs(Key key)
            {
                Key = key;
            }
            public Key Key {get;}
        }
        public delegate void NameTextKeyDownEventHandler(object sender, NameTextKeyEventArgs e);
        public event NameTextKeyDownEventHandler NameTextKeyDown;

        /// <summary>
        /// Hooks PreviewKeyDown so NameTextKeyDown subscribers see keys before the TextBox handles
        /// them. Then it validates once the parts exist.
        /// </summary>
        public override void OnApplyTemplate()
        {
            var nameEdit = GetTemplateChild("PART_NameTextBox") as TextBox;
            nameEdit.PreviewKeyDown += OnNameTextKeyDown;

            ValidateName();

        }

        internal void OnNameTextKeyDown(object sender, KeyEventArgs e)
        {
            NameTextKeyDown?.Invoke(this, new NameTextKeyEventArgs(e.Key));
        }

        public void ValidateName()
        {
            // The first validation, and any before the control is loaded (the name may arrive
            // after the checker), records the starting name; later calls compare against it to
            // set IsModified.
            if (_changes++ == 0 || !IsLoaded)
            {
                _originalItemName = ItemName;
            }
            else
            {
                IsModified = ItemName != _originalItemName;
            }

            // The checker runs only when the name differs ordinally from the last checked name.
            // For example, validating "AXIS1" twice calls the checker once and reuses the cached
            // error the second time. Without a checker, the error is cleared.
            NameCheckerDelegate nameChecker = NameChecker;
            if (nameChecker != null)
            {
                string itemName = ItemName;
                if (String.CompareOrdinal(_lastCheckedName, itemName) != 0)
                {
                    // Records both the error and the checked name, so later calls with the same
                    // name reuse the result.
                    _lastError = NameError = nameChecker(this, itemName);
                    _lastCheckedName = itemName;
                }
            }
            else
            {
                _lastError = null;
            }
            NameError = _lastError;
        }
        /// <summary>
        /// Only resets the cache; it does not validate. The next ValidateName will call the checker
        /// even for an unchanged name, which matters when the checker's answer for the same name
        /// can change.
        /// </summary>
        public void InvalidateErrorCheck()
        {
            _lastCheckedName = s_uniqueString;
        }
        /// <summary>
        /// Does nothing before the template has been applied, because the lookup then yields null.
        /// </summary>
        public void FocusNameEdit()
        {
            var box = GetTemplateChild("PART_NameTextBox") as TextBox;
            box?.Focus();
        }

        /// <summary>
        /// An empty string tells WPF validation there is no error. The indexer reports errors only
        /// for the "ItemName" column.
        /// </summary>
        string IDataErrorInfo.Error => NameError ?? string.Empty;

        string IDataErrorInfo.this[string columnName] =>
            columnName == "ItemName" ? NameError ?? string.Empty : string.Empty;
    }
}
