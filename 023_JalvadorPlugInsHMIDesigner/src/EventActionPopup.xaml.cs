/*
 * Runs the popup editor for an HMI item's event actions. LoadData binds a descriptor and passes
 * the action list from GetActionListCopy to the embedded action list control. ApplyAndClose then
 * checks the edited list and either writes it back to the descriptor or shows the errors in a
 * title-bar tooltip. Enter applies, while Escape is ignored as long as there are unapplied edits.
 * Closing reloads with null, so the next LoadData starts fresh. GetInstance keeps one shared popup
 * per thread and forgets it once it closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using Jalvador.PlugIns.HMIDesigner.Properties;
using Jalvador.HMIComponents;
using Pelrorix.Windows.Controls;




using Jalvador.SharedLibrary;
using System.ComponentModel;
using Jalvador.BaseLib;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Data;
using Pelrorix.Windows;
using System.Windows.Documents;
using T = Jalvador.TGDLib;
using Jalvador.TGDLib;
using System.Linq;

namespace Jalvador.PlugIns.HMIDesigner
{
    public partial class EventActionPopup : EditorPopup
    {
        // this error tooltip is attached to the title bar but does not appear to be related to the title bar
        // this is by design

        EventActionList _modifiedActions = null;
        /// <summary>
        /// Size of the hosting window at the last SizeChanged. It starts at 0x0, so the first event
        /// can never count as shrinking.
        /// </summary>
        Size _lastGrownSize;
        /// <summary>
        /// Created by the first ShowErrorTooltip call; later calls only replace its Message.
        /// </summary>
        IncompleteItemError _errorTooltipContent = null;

        public bool ContinueOnExecError
        {
            get => (bool)GetValue(ContinueOnExecErrorProperty);
            set => SetValue(ContinueOnExecErrorProperty, value);
        }

        /// <summary>
        /// Dependency property with a default of false. LoadData fills it from the descriptor's
        /// existing list, and ApplyAndClose copies it onto the edited list.
        /// </summary>
        public static readonly DependencyProperty ContinueOnExecErrorProperty = DependencyProperty.Register(
            "ContinueOnExecError",
            typeof(bool),
            typeof(EventActionPopup),
            new PropertyMetadata(false.Box()));

        /// <summary>
        /// ThreadStatic gives each thread its own shared popup through GetInstance.
        /// </summary>
        [ThreadStatic]
        static EventActionPopup s_Instance = null;

        public override string HelpKeyword
        {
            get
            {
                return __ActionList.HelpKeyword;
            }
        }

        public override IInputElement FocusTarget
        {
            get
            {
                // Returns null while the action list control does not exist yet.
                if (__ActionList == null)
                    return null;
                return __ActionList.FocusTarget;
            }
        }

        public EventActionPopup()
        {
            this.SetDefaultLockedState(false, true);
            this.Title = Localizable.StrEventActions;

            InitializeComponent();

            // Walks up the visual tree from Child to its topmost ancestor. The handler is removed
            // before it is added, so reopening the popup does not subscribe it twice.
            this.Opened += (s, e) =>
            {
                DependencyObject parent = VisualTreeHelper.GetParent(Child);
                DependencyObject p;
                while ((p = VisualTreeHelper.GetParent(parent)) != null)
                {
                    parent = p;
                }
                FrameworkElement window = parent as FrameworkElement;
                if (window != null)
                {
                    window.SizeChanged -= this.Window_SizeChanged;
                    window.SizeChanged += this.Window_SizeChanged;
                }
            };

            // MinWidth follows the list's own ActualWidth through GrowOnlyConverter, with a start
            // value of 100. Window_SizeChanged clears MinWidth and MinHeight when the window
            // shrinks.
            __ActionList.SetBinding(MinWidthProperty, new Binding { Source = __ActionList, Path = new PropertyPath(ActualWidthProperty), Converter = new GrowOnlyConverter { StartValue = 100 } });
        }

        void UpdateIsModified(object sender, EventArgs e)
        {
            // The popup counts as modified if either the action list or the timeout control
            // reports a change. While it is modified, Escape does nothing.
            IsModified = __ActionList.IsModified || __ExtraTimeoutControl.IsModified;
        }

        void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Example: last size 500x300, new size 480x300. The width dropped, so this branch
            // runs. Growth in either dimension only updates _lastGrownSize.
            if (_lastGrownSize.Height > e.NewSize.Height || _lastGrownSize.Width > e.NewSize.Width)
            {
                if (__ActionList.GrowOnly)
                {
                    //we are shrinking the size of our popup, let us forget about the grow only restriction so we can shrink to fit
                    __ActionList.MinHeight = 0;
                    __ActionList.MinWidth = 0;
                    __ActionList.InvalidateMeasure();
                }
            }
            // Recorded on every event, so each comparison is against the previous size only.
            _lastGrownSize = e.NewSize;
        }

        protected override void OnEnterPressed(KeyEventArgs e)
        {
            if (SuspendEnterEscapeOrCancel)
                return;

            // In direct edit mode Enter is not handled here and reaches the text editor unchanged.
            if (Settings.Default.DirectEdit)
                return;

            // Moving focus out of a text box makes it lose focus. A binding that updates on
            // LostFocus, the WPF TextBox default, then commits the typed value before the apply.
            if (Keyboard.FocusedElement is TextBoxBase entryTextBox)
                entryTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

            // Without this statement, the popup will not close
            _isClosedByKey = true;
            ApplyAndClose();
            e.Handled = true;
        }

        /// <summary>
        /// this overide intercepts ESC and prevents the popup from closing
        /// </summary>
        /// <param name="e"></param>
        protected override void OnEscapeOrCancelPressed(KeyEventArgs e)
        {
            if (SuspendEnterEscapeOrCancel)
                return;

            // Escape only reaches the base handler while nothing is modified. Edits must be
            // applied with Enter or ApplyAndClose.
            if (IsModified)
                return;

            base.OnEscapeOrCancelPressed(e);
        }

        private void ShowErrorTooltip(string error)
        {
            if (_errorTooltipContent == null)
            {
                _errorTooltipContent = new IncompleteItemError(error);
            }
            else
            {
                _errorTooltipContent.Message = error;
            }

            // The tooltip is shown on the header of the popup's title bar.
            __content.Header.ShowErrorToolTip(_errorTooltipContent);
        }

        public override void ApplyAndClose()
        {
            List<string> validationErrors = new List<string>();


            // In direct edit mode the typed text is first turned into actions. If that fails, the
            // errors are shown, nothing is written and the popup stays open.
            if (Settings.Default.DirectEdit && !__ActionList.ConvertTextToActions(false, validationErrors))
            {
                ShowErrorTooltip(validationErrors.ToMultiline());
                return;
            }

            // The timeout and the continue flag are copied onto the edited list before the checks,
            // so they are part of what gets assigned.
            if (_modifiedActions != null)
            {
                _modifiedActions.ExtraExecTimeout = __ExtraTimeoutControl.ExtraTimeout;
                _modifiedActions.ContinueOnExecuteError = ContinueOnExecError;
            }

            validationErrors.Clear();

            if (DataContext is IHmiEventItemDescriptor data)
            {
                // if no actions, just remove validator
                if (_modifiedActions.Actions.Count == 0)
                {
                    data.ActionList = null;
                    this.ForceClose(false);
                    return;
                }

                IValidatorInEditorContext validator = data.Validator;
                if (validator != null)
                {
                    // The list is validated against the descriptor's validator under the item's
                    // content name. If valid, it replaces the descriptor's ActionList and the
                    // popup closes. Otherwise the errors are shown and the popup stays open.
                    _modifiedActions.ValidateAgainst(validator, data.ContentName);
                    if (_modifiedActions.IsValid)
                    {
                        data.ActionList = _modifiedActions;
                        this.ForceClose(false);
                        return;
                    }
                    else
                    {
                        validationErrors.AddRange(_modifiedActions.ValidationErrors());
                        ShowErrorTooltip(validationErrors.ToMultiline());
                    }
                }
            }

        }


        private void DirectEdit_Checked(object sender, RoutedEventArgs e)
        {
            // Persists the settings as soon as direct edit is checked.
            Settings.Default.Save();
        }


        public void LoadData(IHmiEventItemDescriptor data, int selected = -1, bool selectedIsError = false)
        {
            // Loading the same descriptor again does nothing, so unapplied edits survive. OnClosed
            // loads null, which makes the next open reload.
            if (DataContext != data)
            {
                DataContext = data;
                if (data != null)
                {
                    ValidatorHelper.SetValidator(this, data.Validator);

                    // Edits go into the list returned by GetActionListCopy; the descriptor's
                    // ActionList is only replaced in ApplyAndClose. A selected value of -1 means
                    // no selection, and selectedIsError also marks that line as an error.
                    _modifiedActions = data.GetActionListCopy();
                    if (selected >= 0)
                    {
                        _modifiedActions.SelectedItem = selected;
                    }
                    __ActionList.DataContext = data;
                    __ActionList.ActionList = _modifiedActions;
                    __ActionList.ContextControlName = data.ContentName;
                    if (selected >= 0 && selectedIsError) __ActionList.SetErrorLine(selected);
                }
                else
                {
                    ValidatorHelper.SetValidator(this, null);
                    _modifiedActions = null;
                    __ActionList.DataContext = null;
                    __ActionList.ActionList = null;
                    __ActionList.ContextControlName = null;
                }

                // Cleared after loading, so the load itself never counts as an edit.
                __ActionList.IsModified = false;

                // Read from the descriptor's current list. It is false when there is no descriptor
                // or no list.
                ContinueOnExecError = data != null && data.ActionList != null ? data.ActionList.ContinueOnExecuteError : false;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Clearing DataContext lets a later LoadData with the same descriptor pass the
            // equality check.
            LoadData(null);
        }

        public int GetActionCount()
        {
            // Zero while nothing is loaded.
            if (_modifiedActions == null) return 0;
            return _modifiedActions.Actions.Count;
        }

        public static EventActionPopup GetInstance(bool createOnNeed)
        {
            if (s_Instance == null && createOnNeed)
            {
                s_Instance = new EventActionPopup();
                // On close, the handler clears the data and drops the shared reference, but only
                // if it still points at this popup. A later GetInstance(true) then builds a new
                // popup, while GetInstance(false) returns null.
                s_Instance.Closed += delegate (object s, EventArgs a) 
                {
                    EventActionPopup popup = s as EventActionPopup;
                    if (popup != null)
                    {
                        popup.LoadData(null);
                        if (s_Instance == popup)
                            s_Instance = null;
                    }
                };
            }
            return s_Instance;
        }
    }
}
