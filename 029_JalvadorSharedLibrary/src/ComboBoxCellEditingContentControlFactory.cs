/*
 * Supplies a ComboBox-based cell editor and the factory that creates and drives it. The factory
 * builds the combo and hooks its EndEdit event to the owning CellContentControl. BeginEdit marks
 * the combo as editing, opens the drop-down, and defers focus and text selection until the
 * dispatcher is idle. An edit ends in one of three ways: a click on a drop-down entry commits it,
 * focus leaving for anything other than the popup or the editable text box cancels it, or the
 * factory's EndEdit is called. Each of these goes through OnEndEdit, which raises PreviewEndEdit
 * and then EndEdit once per edit.
 */
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;

using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A combo box that reports the end of an edit through two bubbling routed events, each
    /// carrying a Cancel flag.
    /// </summary>
    public class ComboBoxWithEndEditEvent : ComboBoxWithTextSelection
    {
        public static readonly RoutedEvent EndEditEvent = EventManager.RegisterRoutedEvent("EndEdit", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ComboBoxWithEndEditEvent));
        public static readonly RoutedEvent PreviewEndEditEvent = EventManager.RegisterRoutedEvent("PreviewEndEdit", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ComboBoxWithEndEditEvent));
        /// <summary>
        /// Popup template part. It stays null until OnApplyTemplate finds a "PART_Popup" element.
        /// </summary>
        FrameworkElement _dropDown;
        
        /// <summary>
        /// Set to true by the factory's BeginEdit. OnEndEdit checks it, so an edit ends only once
        /// even when several paths fire.
        /// </summary>
        public bool IsEditing { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // If the template has no "PART_Popup", clicks in the drop-down are not intercepted and
            // only focus loss or an explicit EndEdit ends the edit.
            if (GetTemplateChild("PART_Popup") is FrameworkElement dropDown)
            {
                _dropDown = dropDown;
                _dropDown.PreviewMouseDown += OnDropDownMouseDown;
            }
        }

        void OnDropDownMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A mouse-down on any popup element with a DataContext tries to select that object.
            // The edit is committed only when SelectedItem actually took the value; an object the
            // combo rejects leaves the edit open.
            if ((e.OriginalSource is FrameworkElement element) && (element.DataContext != null))
            {
                SelectedItem = element.DataContext;
                if (SelectedItem == element.DataContext)
                    OnEndEdit(true);
            }
        }

        public event RoutedEventHandler EndEdit
        {
            add { AddHandler(EndEditEvent, value); }
            remove { RemoveHandler(EndEditEvent, value); }
        }

        public event RoutedEventHandler PreviewEndEdit
        {
            add { AddHandler(PreviewEndEditEvent, value); }
            remove { RemoveHandler(PreviewEndEditEvent, value); }
        }

        /// <summary>
        /// Cancel is the inverse of commit: OnEndEdit(true) raises events with Cancel false.
        /// IsEditing is cleared before the events are raised, so any nested call made from a
        /// handler returns without raising them again.
        /// </summary>
        public void OnEndEdit(bool commit)
        {
            if (IsEditing)
            {
                IsEditing = false;
                IsDropDownOpen = false;

                // The preview event is raised before the main one; both bubble up from this combo.
                var ev = new EndEditRoutedEventArgs(!commit, PreviewEndEditEvent);
                RaiseEvent(ev);
                
                ev = new EndEditRoutedEventArgs(!commit, EndEditEvent);
                RaiseEvent(ev);
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);

            // Moving focus into the popup or the inherited _editableTextBox keeps the edit open.
            // Focus going anywhere else ends it without committing.
            if ((e.NewFocus != _dropDown) && (e.NewFocus != _editableTextBox))
                OnEndEdit(false);
        }

        public class EndEditRoutedEventArgs : RoutedEventArgs
        {
            public bool Cancel { get; private set; }

            public EndEditRoutedEventArgs(bool cancel, RoutedEvent ev) : base(ev)
            {
                Cancel = cancel;
            }
        }
    }

    /// <summary>
    /// Singleton factory that creates ComboBoxWithEndEditEvent editors and forwards edit commands
    /// to them.
    /// </summary>
    public class ComboBoxCellEditingContentControlFactory : Singleton<ComboBoxCellEditingContentControlFactory>, ICellContentControlFactoryBase
    {
        public object CreateEditingElement(Style editingElementStyle, CellContentControl control)
        {
            var ret = new ComboBoxWithEndEditEvent
            {
                Style = editingElementStyle
            };

            // The owning control learns about the end of an edit only through this subscription.
            ret.EndEdit += control.OnEditingElementEndEditing;

            return ret;
        }

        public void BeginEdit(object editingElement, string forceText)
        {
            if (editingElement is ComboBoxWithEndEditEvent combo)
            {
                combo.IsEditing = true;
                // The drop-down opens at once, while focus and text selection wait for the
                // deferred call below.
                combo.IsDropDownOpen = true;
                DeferredSelectTypeBeginEdit(combo, forceText);
            }
        }

        void DeferredSelectTypeBeginEdit(ComboBoxWithEndEditEvent combo, string forceText)
        {
            // ApplicationIdle priority runs the selection after higher-priority work already
            // queued, such as layout and rendering of the newly opened combo.
            combo.Dispatcher.BeginInvoke(new System.Action(() => SelectTypeBeginEdit(combo, forceText)), DispatcherPriority.ApplicationIdle);
        }

        void SelectTypeBeginEdit(ComboBoxWithEndEditEvent combo, string forceText)
        {
            // With forceText, the combo's text is replaced and the caret goes to the end with
            // nothing selected. For example, "a" gives Text "a" with the caret at 1, so further
            // typing appends.
            if (!string.IsNullOrEmpty(forceText))
            {
                combo.Text = forceText;
                combo.Focus();
                combo.SelectText(0, 0);
                combo.PositionCaret(combo.Text.Length);
                combo.FocusTextBox();
                return;
            }

            // Without forceText, all existing text is selected, so typing replaces it. For
            // example, "abc" selects positions 0 through 3.
            combo.Focus();
            combo.PositionCaret(combo?.Text?.Length ?? 0);
            combo.SelectText(0, combo?.Text?.Length ?? 0);
            combo.FocusTextBox();
        }

        public void EndEdit(object editingElement, bool commit)
        {
            if (editingElement is ComboBoxWithEndEditEvent combo)
            {
                combo.OnEndEdit(commit);
            }
        }

        public bool IsEditing(object editingElement)
        {
            // Any object that is not a ComboBoxWithEndEditEvent counts as not editing.
            return editingElement is ComboBoxWithEndEditEvent combo && combo.IsEditing;
        }
    }
}
