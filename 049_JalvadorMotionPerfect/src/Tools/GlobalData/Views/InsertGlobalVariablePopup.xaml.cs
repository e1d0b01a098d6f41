/*
 * A popup that declares a new global variable, or a numbered range of them, through an embedded
 * editor. Pressing Enter or applying runs the checks in a fixed order: range boxes, then names,
 * then binding space. It stops at the first failure and moves focus to the control at fault. On
 * success, binding space is released, the variables are created at _insertAt, binding is taken
 * again, and the caller's handler gets the result. While the popup is open, editor property
 * changes re-run the name check; closing disposes the editor and unhooks that handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.MotionPerfect.Tools.GlobalData.Views
{
    /// <summary>
    /// Interaction logic for InsertGlobalVariablePopup.xaml
    /// </summary>
    public partial class InsertGlobalVariablePopup : Jalvador.SharedLibrary.EditorPopup
    {
        /// <summary>
        /// Called once after a successful creation, with the new variables and the caller's
        /// _parameter passed back unchanged.
        /// </summary>
        private Action<List<variable_t>, object> _editCompleteHandler;
        private object _parameter;
        /// <summary>
        /// Position handed to CreateVariables when the variables are built.
        /// </summary>
        private int _insertAt;

        public override string HelpKeyword => "MotionPerfect";

        public override IInputElement FocusTarget => __editor?.NameBox;

        public InsertGlobalVariablePopup(Action<List<variable_t>, object> editCompleteHandler, object parameter, string name, IEnumerable<string> allTypes, string selectedType, string stringLength, GlobalDataManager globalDataManager, int insertAt)
        {
            _editCompleteHandler = editCompleteHandler;
            _parameter = parameter;
            _insertAt = insertAt;
            DataContext = this;
            SetDefaultLockedState(true, true);

            InitializeComponent();

            __editor.Initialize(name, allTypes, selectedType, stringLength, globalDataManager);
            this.IsModified = true; // For new variable component, always modified.
        }

        protected override void OnEnterPressed(KeyEventArgs e)
        {
            e.Handled = true;
            ApplyAndClose();
        }

        public override void ApplyAndClose()
        {
            if (!ValidateRangeElement(__editor.__tbRangeFrom))
            {
                __editor.DeferredSetFocusToRangeFromControl();
                return;
            }

            if (!ValidateRangeElement(__editor.__tbRangeTo))
            {
                __editor.DeferredSetFocusToRangeToControl();
                return;
            }

            if (!ValidateNames())
            {
                __editor.DeferredSetFocusToNameControl();
                return;
            }

            if (!HasFreeBindingSpace())
            {
                __editor.DeferredSetFocusToBindingControl();
                return;
            }

            List<variable_t> result = null;
            try
            {
                // Binding is released before creation and taken again afterwards, and also in the
                // catch, so the editor's allocation is restored even when creation throws.
                __editor.DeallocateBinding();
                result = __editor.CreateVariables(_insertAt);
                __editor.AllocateBinding();
            }
            catch (Exception ex)
            {
                __editor.AllocateBinding();

                // Creation failed: the error is shown against the placement target's window and
                // the popup stays open.
                MPErrorReport.ReportError(Window.GetWindow(this.PlacementTarget), Localizable.StrError, ex);
                return;
            }

            _editCompleteHandler?.Invoke(result, _parameter);

            // Always close the popup.
            ForceClose(false);
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            if (__editor != null)
            {
                __editor.PropertyChanged += OnVarPropertyChanged;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            if (__editor != null)
            {
                __editor.Dispose();
                __editor.PropertyChanged -= OnVarPropertyChanged;
            }

            base.OnClosed(e);
        }

        void OnVarPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Names are re-checked when the display name changes. In range mode they are also
            // re-checked when the mode or the range changes, but only while the count stays within
            // MaxNumberOfBatchVars. Range is read from the static DeclareGlobalVariable.Range, not
            // from the editor.
            if (__editor.IsVariablesRange == false && e.PropertyName == nameof(DeclareGlobalVariable.DisplayName) ||
                (__editor.IsVariablesRange == true &&
                    (e.PropertyName == nameof(DeclareGlobalVariable.DisplayName) ||
                     e.PropertyName == nameof(DeclareGlobalVariable.IsVariablesRange) ||
                     e.PropertyName == nameof(DeclareGlobalVariable.Range)) &&
                    ((DeclareGlobalVariable.Range.RangeTo - DeclareGlobalVariable.Range.RangeFrom) + 1) <= SharedLib_SettingsProxy.Default.MaxNumberOfBatchVars))
            {
                ValidateNames();
            }
        }

        /// <summary>
        /// Reversed or oversized ranges fail here without any tooltip. In single mode the loop runs
        /// once with the bare name. In range mode each suffixed name is checked: "Axis" with range
        /// 3..5 checks Axis3, Axis4 and Axis5, stopping at the first invalid one and showing its
        /// message.
        /// </summary>
        protected bool ValidateNames()
        {
            if (__editor.IsVariablesRange &&
                DeclareGlobalVariable.Range.RangeFrom > DeclareGlobalVariable.Range.RangeTo)
                return false;
            if (__editor.IsVariablesRange &&
                ((DeclareGlobalVariable.Range.RangeTo - DeclareGlobalVariable.Range.RangeFrom) + 1) > SharedLib_SettingsProxy.Default.MaxNumberOfBatchVars)
                return false;

            int range = DeclareGlobalVariable.Range.RangeFrom;

            do
            {
                string displayName = __editor.DisplayName;
                if (__editor.IsVariablesRange)
                {
                    displayName += range;
                    ++range;
                }

                string errorMsg;
                if (!GlobalDataManager.ValidateNewName(
                        displayName,
                        __editor.Manager?.Variables,
                        __editor.Manager.Project,
                        validateForFunctionArgument: true,
                        out errorMsg))
                {
                    __content.Header.ShowErrorToolTip(errorMsg);
                    return false;
                }
            } while (__editor.IsVariablesRange && range <= DeclareGlobalVariable.Range.RangeTo);

            __content.Header.HideErrorToolTip();
            return true;
        }

        /// <summary>
        /// Shows the first WPF validation error of the range box, or clears the tooltip when there
        /// is none.
        /// </summary>
        private bool ValidateRangeElement(TextBoxWithUpDownLinearInt rangeElement)
        {
            // i.e. Was there a validation error
            if (Validation.GetHasError(rangeElement))
            {
                string errorText = Validation.GetErrors(rangeElement).FirstOrDefault().ErrorContent.ToString();
                __content.Header.ShowErrorToolTip(errorText);
                return false;
            }
            else
            {
                __content.Header.HideErrorToolTip();
                return true;
            }
        }

        /// <summary>
        /// Asks the editor whether space exists for Size times the variable count. For example,
        /// Size 4 with range 1..10 requests 40. A reversed range keeps the multiplier at 1, and a
        /// null editor counts as having space.
        /// </summary>
        private bool HasFreeBindingSpace()
        {
            if (__editor != null)
            {
                //  if range editing
                int multiplyBy = 1;
                if (__editor.IsVariablesRange && DeclareGlobalVariable.Range.RangeTo >= DeclareGlobalVariable.Range.RangeFrom)
                    multiplyBy = (DeclareGlobalVariable.Range.RangeTo - DeclareGlobalVariable.Range.RangeFrom) + 1;
                var result = __editor.HasFreeBindingSpace(__editor.Size * multiplyBy, __editor.Size, StringTable.StrCannotCreateVariable_s_, false);
                // Item1 reports whether there is enough space; Item2 holds the message to show
                // when there is not.
                if (!result.Item1)
                {
                    __content.Header.ShowErrorToolTip(result.Item2);
                    return false;
                }
                else
                {
                    __content.Header.HideErrorToolTip();
                }
            }

            return true;
        }
    }
}
