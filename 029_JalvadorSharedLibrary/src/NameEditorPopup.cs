/*
 * Shows a popup for editing a name. Its XAML content's name text box and apply button are located
 * by part name once layout has produced them. Most properties are NameControl,
 * HeaderedContentControl or NameDialogNew dependency properties added as owners here. NameError is
 * registered here and bound one way to the embedded __Editor's NameError. That error decides
 * whether the apply button is enabled, whether Enter and ApplyAndClose may close the popup, and
 * whether an error tooltip appears under the text box. OnOk, when set, can veto closing, and
 * Recycle clears the item-specific values so the instance can be reused.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using static Jalvador.SharedLibrary.NameDialogNew;

namespace Jalvador.SharedLibrary
{
    public partial class NameEditorPopup : EditorPopup
    {
        private TextBox _editorBox;
        private Button _btnOK;

        /// <summary>
        /// Targets the name text box once it has been found; before that, it falls back to
        /// FocusManager's focused element for this popup.
        /// </summary>
        public override IInputElement FocusTarget
        {
            get
            {
                if (_editorBox != null)
                    return _editorBox;

                return FocusManager.GetFocusedElement(this);
            }
        }

        #region Public Properties

        /// <summary>
        /// AddOwner reuses NameControl's property rather than registering a new one, so the same
        /// identifier and default metadata apply here.
        /// </summary>
        public static readonly DependencyProperty NameCheckerProperty = NameControl.NameCheckerProperty.AddOwner(typeof(NameEditorPopup));

        public NameControl.NameCheckerDelegate NameChecker
        {
            get { return (NameControl.NameCheckerDelegate)GetValue(NameCheckerProperty); }
            set { SetValue(NameCheckerProperty, value); }
        }

        public static readonly DependencyProperty ItemNameProperty = NameControl.ItemNameProperty.AddOwner(typeof(NameEditorPopup));

        public string ItemName
        {
            get { return (string)GetValue(ItemNameProperty); }
            set { SetValue(ItemNameProperty, value); }
        }

        public static readonly DependencyProperty ItemTitleProperty = NameControl.ItemTitleProperty.AddOwner(typeof(NameEditorPopup));

        public object ItemTitle
        {
            get { return GetValue(ItemTitleProperty); }
            set { SetValue(ItemTitleProperty, value); }
        }

        public static readonly DependencyProperty HeaderProperty = HeaderedContentControl.HeaderProperty.AddOwner(typeof(NameEditorPopup));

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public static readonly DependencyProperty FooterProperty = NameControl.FooterProperty.AddOwner(typeof(NameEditorPopup));

        public object Footer
        {
            get { return GetValue(FooterProperty); }
            set { SetValue(FooterProperty, value); }
        }

        public static readonly DependencyProperty CharacterCasingProperty = NameControl.CharacterCasingProperty.AddOwner(typeof(NameEditorPopup));

        public CharacterCasing CharacterCasing
        {
            get { return (CharacterCasing)GetValue(CharacterCasingProperty); }
            set { SetValue(CharacterCasingProperty, value); }
        }

        public static readonly DependencyProperty ErrorAsToolTipProperty = NameControl.ErrorAsToolTipProperty.AddOwner(typeof(NameEditorPopup));

        public bool ErrorAsToolTip
        {
            get { return (bool)GetValue(ErrorAsToolTipProperty); }
            set { SetValue(ErrorAsToolTipProperty, value); }
        }

        public static readonly DependencyProperty IsReadOnlyProperty = NameControl.IsReadOnlyProperty.AddOwner(typeof(NameEditorPopup));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// GrowOnly comes from NameDialogNew; the SizeChanged handler in the constructor reads it.
        /// </summary>
        public static readonly DependencyProperty GrowOnlyProperty = NameDialogNew.GrowOnlyProperty.AddOwner(typeof(NameEditorPopup));

        public bool GrowOnly
        {
            get { return (bool)GetValue(GrowOnlyProperty); }
            set { SetValue(GrowOnlyProperty, value); }
        }

        /// <summary>
        /// NameError gets its value through the one-way binding to __Editor that the LayoutUpdated
        /// handler sets, and each change runs OnNameError_Changed.
        /// </summary>
        public static readonly DependencyProperty NameErrorProperty = DependencyProperty.Register(
            "NameError", typeof(string), typeof(NameEditorPopup),
            new FrameworkPropertyMetadata(null, OnNameError_Changed));

        public string NameError
        {
            get { return (string)GetValue(NameErrorProperty); }
            private set { SetValue(NameErrorProperty, value); }
        }

        private static void OnNameError_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NameEditorPopup popup = d as NameEditorPopup;
            popup.UpdateErrorTooltip();
        }

        /// <summary>
        /// Reads the error from __Editor directly rather than from NameError; the tooltip is shown
        /// below the text box only when ErrorAsToolTip is true and an error exists, and every other
        /// state hides it.
        /// </summary>
        private void UpdateErrorTooltip()
        {
            if (ErrorAsToolTip && __Editor.NameError != null)
            {
                ShowErrorTooltipFor(_editorBox, __Editor.NameError, PlacementMode.Bottom);
            }
            else
            {
                HideErrorTooltip();
            }
        }

        #endregion

        #region Ctors

        public NameEditorPopup(NameControl.NameCheckerDelegate nameChecker) : this(null, null, nameChecker)
        {
        }

        public NameEditorPopup(object header, NameControl.NameCheckerDelegate nameChecker) : this(header, null, nameChecker)
        {
        }

        /// <summary>
        /// The properties are set before InitializeComponent, so they already hold their values
        /// when the XAML content is created.
        /// </summary>
        public NameEditorPopup(object header, object footer, NameControl.NameCheckerDelegate nameChecker)
        {
            NameChecker = nameChecker;

            Header = header;
            Footer = footer;

            InitializeComponent();

            // With GrowOnly on, the minimum sizes only ratchet upward: content measuring 300 wide
            // and then 250 keeps MinWidth at 300, so the popup does not shrink.
            __content.SizeChanged += (s, a) =>
            {
                if (GrowOnly)
                {
                    if (a.NewSize.Height > __content.MinHeight)
                        __content.MinHeight = a.NewSize.Height;
                    if (a.NewSize.Width > __content.MinWidth)
                        __content.MinWidth = a.NewSize.Width;
                }
            };

            // The parts exist only after the content is laid out, so they are searched on each
            // layout pass until the text box is found; after that the whole block is skipped.
            __content.LayoutUpdated += (s, e) =>
            {
                if (_editorBox == null)
                {
                    _editorBox = __content.FindVisualChildByName<TextBox>("PART_NameTextBox");

                    if (_editorBox != null)
                    {
                        // Focus and select-all happen once, on the pass that first finds the box.
                        _editorBox.Focus();
                        _editorBox.SelectAll();
                    }

                    if (_btnOK == null)
                    {
                        _btnOK = __content.FindVisualChildByName<Button>("PART_ButtonApply");

                        if (_btnOK != null)
                        {
                            // The button's IsEnabled follows the editor's NameError through
                            // NullConverter.NullToTrue and updates on every change.
                            BindingOperations.SetBinding(_btnOK, IsEnabledProperty, new Binding("NameError")
                            {
                                Source = __Editor,
                                Converter = NullConverter.NullToTrue,
                                Mode = BindingMode.OneWay,
                                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                            });
                        }
                    }


                    // This binding is set again on every pass where the text box is still missing,
                    // and each call replaces the previous binding.
                    BindingOperations.SetBinding(this, NameErrorProperty, new Binding("NameError")
                    {
                        Source = __Editor,
                        Mode = BindingMode.OneWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    });
                }
            };
        }

        #endregion

        /// <summary>
        /// An Enter press while there is a name error is left unhandled and the popup stays open;
        /// _isClosedByKey is set before ApplyAndClose runs.
        /// </summary>
        protected override void OnEnterPressed(KeyEventArgs e)
        {
            if (SuspendEnterEscapeOrCancel)
                return;

            if (__Editor?.NameError == null)
            {
                _isClosedByKey = true;
                ApplyAndClose();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Once the content is modified, Escape or cancel is ignored here and the base handling is
        /// skipped.
        /// </summary>
        protected override void OnEscapeOrCancelPressed(KeyEventArgs e)
        {
            if (IsModified)
                return;

            base.OnEscapeOrCancelPressed(e);
        }

        /// <summary>
        /// Closes only when there is no name error and OnOk is either unset or returns true; if
        /// OnOk returns false, for example for a name the caller rejects, the popup stays open.
        /// </summary>
        public override void ApplyAndClose()
        {
            if (__Editor?.NameError == null)
            {
                if (OnOk == null || OnOk.Invoke(this, ItemName))
                    ForceClose(false);
            }
        }

        /// <summary>
        /// Called with this popup and ItemName when applying, and its boolean result decides
        /// whether the popup closes.
        /// </summary>
        public OnOkHandlerDelegate OnOk;

        /// <summary>
        /// Clears the header, footer, checker and item values so the same popup instance can be
        /// used for another item.
        /// </summary>
        public void Recycle()
        {
            Header = null;
            Footer = null;

            NameChecker = null;
            ItemName = null;
            ItemTitle = null;
        }
    }
}
