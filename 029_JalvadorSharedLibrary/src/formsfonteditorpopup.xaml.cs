using System;
using System.Drawing.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Jalvador.BaseLib;
using System.Drawing;
using System.Windows.Threading;

namespace Jalvador.SharedLibrary
{
    /// <summary>    
    /// Editor popup based on <see cref="EditorPopup"/> to show popup containing
    /// <see cref="FormsFontEditor"/>. Unlike other editor popups, it has no target (PlacementTarget) to set font,
    /// but provides <see cref="Presenter"/> by <see cref="SetFont(System.Drawing.Font)"/>
    /// which is used for binding and <see cref="ApplyAndClose"/> will rebuild <see cref="Font"/> with new values if required
    /// </summary>
    public partial class FormsFontEditorPopup : EditorPopup
    {
        private FontCollection _fontCollection;
        /// <summary>
        /// The font name field is the focus target; focus leaving it closes the popup.
        /// </summary>
        public override IInputElement FocusTarget => __Editor.__FontName;

        public FontPresenter Presenter
        {
            get;
            private set;
        }
        
        public FormsFontEditorPopup(FontCollection fontCollection)
        {
            if (fontCollection == null)
            {
                throw new ArgumentNullException("fontCollection");
            }
            _fontCollection = fontCollection;
            StaysOpen = false;
            Focusable = true;
            SetDefaultLockedState(false, true);
            Title = Properties.Localizable.StrFontEditor;
            InitializeComponent();
        }
        /// <summary>
        /// Sets the font to be edited
        /// </summary>
        /// <param name="font"></param>
        public void SetFont(System.Drawing.Font font)
        {
            // A new presenter per call so edits never carry over; the Modified flag is reset after
            // the handler is attached.
            DataContext =
                        Presenter = new FontPresenter(font, _fontCollection);
            Presenter.Modified += delegate { IsModified = true; };
            IsModified = false;
        }


        /// <summary>
        /// Enter is swallowed and does not apply or close.
        /// </summary>
        protected override void OnEnterPressed(KeyEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// Applies only when the placement target is a FormsFontEditorControl; if building or
        /// setting the font throws, the message is shown and the popup stays open.
        /// </summary>
        public override void ApplyAndClose()
        {
            if (IsOpen)
            {
                var control = PlacementTarget as FormsFontEditorControl;
                if (control != null)
                {
                    try
                    {
                        control.Font = Presenter.Font;
                    }
                    catch (Exception x)
                    {
                        __content.Header.ShowErrorToolTip(x.Message);
                        return;
                    }
                }
                DefferedClose(false);
            }
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            if (!FocusTarget.IsKeyboardFocusWithin && IsOpen && !Locked)
            {
                DefferedClose(false);
            }
        }

        /// <summary>
        /// Closing is posted at Input priority rather than done inside the current focus or apply
        /// handler.
        /// </summary>
        private void DefferedClose(bool byKey)
        {
            Dispatcher.BeginInvoke(new Action(() => ForceClose(byKey)), DispatcherPriority.Input);
        }
    }
}
