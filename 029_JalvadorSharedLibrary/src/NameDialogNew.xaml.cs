/*
 * Hosts a NameControl editor in a dialog window. It re-exposes the editor's properties through
 * AddOwner and mirrors the editor's error. When ErrorAsToolTip is set, it shows that error as a
 * tooltip under the name box. On load, it binds its NameError to the editor, fixes its minimum
 * size to the laid-out size, revalidates, and focuses and selects the name. OK closes the dialog
 * with a true result unless the OnOk handler vetoes it. The GrowOnly option keeps raising the
 * minimum size as the window is enlarged.
 */
using Jalvador.BaseLib;
using Jalvador.Themes;
using System.Windows;
using Jalvador.SharedLibrary;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for NameDialogNew.xaml
    /// </summary>
    public partial class NameDialogNew : TWindow, IHelp
    {
        /// <summary>
        /// Help keyword exposed through IHelp.
        /// </summary>
        public string HelpKeyword { get; set; }

        public delegate bool OnOkHandlerDelegate(object sender, string name);

        /// <summary>
        /// AddOwner reuses NameControl's property identity, so the dialog's values and the editor's
        /// values share one property definition.
        /// </summary>
        public static readonly DependencyProperty NameCheckerProperty =
            NameControl.NameCheckerProperty.AddOwner(typeof(NameDialogNew));
        public NameControl.NameCheckerDelegate NameChecker
        {
            get { return (NameControl.NameCheckerDelegate)GetValue(NameCheckerProperty); }
            set { SetValue(NameCheckerProperty, value); }
        }

        public static readonly DependencyProperty ItemNameProperty =
            NameControl.ItemNameProperty.AddOwner(typeof(NameDialogNew));
        public string ItemName
        {
            get { return (string) GetValue(ItemNameProperty); }
            set { SetValue(ItemNameProperty, value); }
        }

        public static readonly DependencyProperty ItemTitleProperty =
            NameControl.ItemTitleProperty.AddOwner(typeof(NameDialogNew));
        public object ItemTitle
        {
            get { return GetValue(ItemTitleProperty); }
            set { SetValue(ItemTitleProperty, value); }
        }

        public static readonly DependencyProperty HeaderProperty =
            HeaderedContentControl.HeaderProperty.AddOwner(typeof(NameDialogNew));
        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public static readonly DependencyProperty FooterProperty =
            NameControl.FooterProperty.AddOwner(typeof(NameDialogNew));
        public object Footer
        {
            get => GetValue(FooterProperty);
            set => SetValue(FooterProperty, value);
        }

        public static readonly DependencyProperty CharacterCasingProperty =
            NameControl.CharacterCasingProperty.AddOwner(typeof(NameDialogNew));
        public System.Windows.Controls.CharacterCasing CharacterCasing
        {
            get => (System.Windows.Controls.CharacterCasing) GetValue(CharacterCasingProperty);
            set => SetValue(CharacterCasingProperty, value);
        }

        /// <summary>
        /// This property is registered afresh rather than shared with NameControl, because
        /// NameControl's version is read-only. The dialog's copy is filled by a one-way binding set
        /// up on load.
        /// </summary>
        public static readonly DependencyProperty NameErrorProperty = DependencyProperty.Register("NameError", typeof(string), typeof(NameDialogNew), new FrameworkPropertyMetadata(null, OnNameError_Changed));
        public string NameError
        {
            get { return (string)GetValue(NameErrorProperty); }
            private set { SetValue(NameErrorProperty, value); }
        }
        static void OnNameError_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dlg = d as NameDialogNew;
            dlg.UpdateErrorTooltip();
        }

        /// <summary>
        /// Reads the editor's error directly. The tooltip appears below the text box only when
        /// ErrorAsToolTip is on and an error exists; otherwise any visible tooltip is hidden.
        /// </summary>
        void UpdateErrorTooltip()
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

        public static readonly DependencyProperty ErrorAsToolTipProperty =
            NameControl.ErrorAsToolTipProperty.AddOwner(typeof(NameDialogNew));
        public bool ErrorAsToolTip
        {
            get { return (bool)GetValue(ErrorAsToolTipProperty); }
            set { SetValue(ErrorAsToolTipProperty, value); }
        }


        public static readonly DependencyProperty IsReadOnlyProperty =
            NameControl.IsReadOnlyProperty.AddOwner(typeof(NameDialogNew));
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value);}
        }

        /// <summary>
        /// When true, every enlargement of the window becomes its new minimum size.
        /// </summary>
        public static readonly DependencyProperty GrowOnlyProperty = DependencyProperty.Register("GrowOnly", typeof(bool), typeof(NameDialogNew));
        public bool GrowOnly
        {
            get => (bool)GetValue(GrowOnlyProperty);
            set => SetValue(GrowOnlyProperty, value);
        }

        TextBox _editorBox;
        /// <summary>
        /// Returning false from this handler keeps the dialog open; leaving it null always accepts.
        /// </summary>
        public OnOkHandlerDelegate OnOk;
        ErrorTooltip _errorTooltip;

        public NameDialogNew(NameControl.NameCheckerDelegate nameChecker) : this(null, null, nameChecker)
        {}

        public NameDialogNew(object header, NameControl.NameCheckerDelegate nameChecker) : this(header, null, nameChecker)
        {}

        public NameDialogNew(object header, object footer, NameControl.NameCheckerDelegate nameChecker)
        {
            NameChecker = nameChecker;
            Header = header;
            Footer = footer;
            // The minimums only ratchet upward. For example, with MinWidth at 300, resizing to 500
            // wide sets MinWidth to 500, and the window can no longer be narrowed below that.
            SizeChanged += (s, a) =>
            {
                if (GrowOnly)
                {
                    if (a.NewSize.Height > MinHeight)
                        MinHeight = a.NewSize.Height;
                    if (a.NewSize.Width > MinWidth)
                        MinWidth = a.NewSize.Width;
                }
            };

            // The template is applied by load time, so the text box can be found by name and the
            // error binding attached.
            Loaded += (o, e) =>
            {
                _editorBox = __Editor.FindVisualChildByName<TextBox>("PART_NameTextBox");;
                SetBinding(NameErrorProperty, new System.Windows.Data.Binding() { Source = __Editor, Path = new PropertyPath(NameControl.NameErrorProperty), Mode = System.Windows.Data.BindingMode.OneWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged});

                // Deferred through the dispatcher so it runs after the load pass. The window's
                // actual size then becomes its minimum, the editor revalidates, and all text is
                // selected so typing replaces the name.
                Dispatcher.BeginInvoke((System.Action) (() =>
                {
                    HideMinimizeButton();
                    MinWidth  = ActualWidth;
                    MinHeight = ActualHeight;
                    __Editor.ValidateName();
                    _editorBox?.Focus();
                    _editorBox.SelectAll();
                }));
            };
            // Creates __Editor from the XAML. The Loaded handler above runs only later, so it can
            // safely use that editor.
            InitializeComponent();
        }

        /// <summary>
        /// The OnOk handler sees the current ItemName and can keep the dialog open by returning
        /// false.
        /// </summary>
        private void OnClickOk(object sender, RoutedEventArgs e)
        {
            if (OnOk != null && !OnOk(this, ItemName))
                return;
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Places an tooltip-styled error message on error
        /// </summary>
        /// <param name="placementTarget">Placement target for the tooltip (null resets placement target to default)</param>
        /// <param name="errorTooltipContent">Can be a string, FlowDocument, IErrorInfo, or any other type with 'string ToString()' overriden</param>
        /// <param name="placementMode">Where to place the tooltip relative to the error-producing element</param>
        public void ShowErrorTooltipFor(UIElement placementTarget, object errorTooltipContent, PlacementMode placementMode = PlacementMode.Bottom)
        {
            // Created lazily on first use and reused for later errors.
            if ( _errorTooltip == null)
                _errorTooltip = new ErrorTooltip();
            _errorTooltip.Show(placementTarget, errorTooltipContent, true, false, 0, placementMode);
        }

        /// <summary>
        /// Hides an error visible for ChangeErrorTooltipFor
        /// </summary>
        public void HideErrorTooltip()
        {
            // Does nothing if no tooltip has been shown yet.
            _errorTooltip?.Hide();
        }

    }
}
