/*
 * Shows a popup in which the user declares one new variable, or a numbered batch of them, and then
 * adds them to the project at a given position. The constructor fills the embedded editor and
 * starts editing either the name or the type. While the popup is open, changes in the editor
 * re-check the name and the initial value. Apply checks the range bounds, name, type, initial
 * value and free binding space, in that order. Only if all pass does it create the variables,
 * report them through VarInserted, and close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.SharedLibrary;
using Global = Jalvador.SharedLibrary.Global;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Services;
using static Jalvador.SharedLibrary.Known;
using Jalvador.PlugIns.IEC61131_3.Properties;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Interaction logic for InsertVariablePopup.xaml
    /// </summary>
    public partial class InsertVariablePopup : EditorPopup
    {
        public override string HelpKeyword
        {
            // The help topic is the general IEC topic, prefixed with "IEC/".
            get { return "IEC/" + IECHelpKeyword.GeneralIECTopic; }
        }

        /// <summary>
        /// Occurs when variables have been inserted.
        /// </summary>
        public event EventHandler<InsertVariableEventArgs> VarInserted;

        /// <summary>
        /// Carries the created variables, in serialized form, to VarInserted subscribers.
        /// </summary>
        public class InsertVariableEventArgs : EventArgs
        {
            public string VarName { get; private set; }
            public IList<EditVariablesAction_Insert.EditVariable> SerializedVariables { get; private set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="InsertVariableEventArgs"/> class.
            /// </summary>
            /// <param name="serializedVariables">The serialized variables.</param>
            public InsertVariableEventArgs(IList<EditVariablesAction_Insert.EditVariable> serializedVariables)
            {
                // VarName is the name of the first variable in the list, or an empty string when
                // the list is empty.
                VarName = serializedVariables.Any() ? serializedVariables.First().VariableName : string.Empty;
                SerializedVariables = serializedVariables;
            }
        }

        // Project containing the variables
        private IECContainer _project;

        // Index where variables are inserted
        private int _insertAt;

        /// <summary>
        /// Gets the prompt text.
        /// </summary>
        public string PromptText { get; private set; }

        /// <summary>
        /// Gets the focus target.
        /// </summary>
        public override IInputElement FocusTarget
        {
            // Null until the editor exists; after that, focus goes to the editor's name box.
            get { return __editor != null ? __editor.NameBox : null; }
        }

        /// <summary>
        /// Gets a value indicating whether the variable has been inserted into project.
        /// </summary>
        public bool VariableInserted { get; private set; }

        /// <summary>
        /// These hold the last message from each validator, so a failure can be shown in the header
        /// tooltip.
        /// </summary>
        private string _nameError = string.Empty;
        private string _variableTypeError = string.Empty;
        private string _initialValueError = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="InsertVariablePopup"/> class.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="newName">New name of the variable.</param>
        /// <param name="promptText">The prompt text.</param>
        /// <param name="allTypes">All types.</param>
        /// <param name="allGroups">All variable groups.</param>
        /// <param name="selectedType">Selected type.</param>
        /// <param name="stringLength">Length of the string.</param>
        /// <param name="selectedGroup">Selected group.</param>
        /// <param name="startEditType">if set to <c>true</c> starts editing the variable type.</param>
        /// <param name="insertAt">Index at which the variable is inserted in the project</param>
        /// <param name="enableDefineRange">Is variables range enabled /> </param>
        /// <summary>
        /// A popup that starts with the name being edited and declares the variables at the end
        /// of their group.
        /// </summary>
        public InsertVariablePopup(string title, string newName, string promptText, SortedDictionary<string, TypeDefinition> allTypes,
            IEnumerable<IECObjectGroup> allGroups, string selectedType, int stringLength, IECObjectGroup selectedGroup, IECContainer project)
            : this(title, newName, promptText, allTypes, allGroups, selectedType, stringLength, selectedGroup, project, false, -1)
        {
        }

        /// <summary>
        /// This constructor does the work; the shorter one passes startEditType false and insertAt
        /// -1. Fields are set before InitializeComponent, and the editor is initialized only after
        /// it, because __editor and __content come from the XAML.
        /// </summary>
        public InsertVariablePopup(string title, string newName, string promptText, SortedDictionary<string, TypeDefinition> allTypes,
            IEnumerable<IECObjectGroup> allGroups, string selectedType, int stringLength, IECObjectGroup selectedGroup, IECContainer project, bool startEditType, int insertAt, bool enableDefineRange = false)
        {
            _insertAt = insertAt;

            Title = title;
            _project = project;
            PromptText = promptText;

            SetDefaultLockedState(true, true);

            InitializeComponent();

            __content.Title = title;

            // Only global, task and POU groups are offered to the editor as places to declare the
            // variable.
            __editor.Initialize(newName, allTypes, 
                allGroups.Where(x => x.IsGlobal || x.IsTask || x.IsPOUGroup), selectedType, stringLength, selectedGroup, project, enableDefineRange);
            
            // The popup is marked modified from the start, since the defaults shown already
            // describe a variable to create.
            IsModified = true;

            // Focus goes to the type selector when startEditType is set; otherwise it goes to the
            // name.
            if (startEditType)
                __editor.DeferredSelectTypeBeginEdit();
            else
                __editor.DeferredNameBeginEdit();
        }
        
        /// <summary>
        /// Called when user presses [Enter] key.
        /// </summary>
        /// <param name="e">Key event arguments</param>
        protected override void OnEnterPressed(KeyEventArgs e)
        {
            // Marking the key handled keeps Enter from being processed further by WPF after the
            // popup has applied.
            e.Handled = true;
            ApplyAndClose();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);

            // Live validation is wired only while the popup is open; OnClosed removes the handler
            // again.
            if (__editor != null)
                __editor.PropertyChanged += OnVarPropertyChanged;
        }

        protected override void OnClosed(EventArgs e)
        {
            if (__editor != null)
            {
                // The editor is disposed and unsubscribed before the base close runs, so no
                // validation runs against a closed popup.
                __editor.Dispose();
                __editor.PropertyChanged -= OnVarPropertyChanged;
            }

            base.OnClosed(e);
        }

        /// <summary>
        /// Applies and closes the popup.
        /// </summary>
        public override void ApplyAndClose()
        {
            // Each check that fails puts focus back on the field at fault and returns, leaving the
            // popup open. The range bounds are checked only in range mode, and they come first
            // because name validation depends on them.
            if (__editor.IsVariablesRange)
            {
                if (!ValidateRangeElement(__editor.__rangeFrom))
                {
                    __editor.DeferredSetFocusToRangeFromControl();
                    return;
                }

                if (!ValidateRangeElement(__editor.__rangeTo))
                {
                    __editor.DeferredSetFocusToRangeToControl();
                    return;
                }
            }

            if (!ValidateName())
            {
                __editor.DeferredNameBeginEdit();
                return;
            }

            if (!ValidateVariableType())
            {
                __editor.DeferredSelectTypeBeginEdit();
                return;
            }

            if (!ValidateInitialValue())
            {
                __editor.DeferredSetFocusToInitialValueControl();
                return;
            }

            // The total size of all variables to be created must fit into the free binding space.
            if (!HasFreeBindingSpace())
            {
                __editor.DeferredSetFocusToBindingControl();
                return;
            }

            List<IECObjectVariable> newVariables = null;
            try
            {
                // The editor's binding is released before the variables are created and claimed
                // again afterwards.
                __editor.DeallocateBinding();
                newVariables = __editor.CreateVariables(_insertAt);
                __editor.IsVariableCreated = true;
                __editor.AllocateBinding();
                // VariableInserted is true only when CreateVariables returned at least one
                // variable.
                VariableInserted = newVariables.Any();
            }
            catch (Exception E)
            {
                // When creation fails, the binding is claimed again, the error is reported, and
                // the popup stays open for correction.
                __editor.AllocateBinding();
                MPErrorReport.ReportError(Window.GetWindow(PlacementTarget), Localizable.TitleError, E);
                return;
            }

            try
            {
                if (VariableInserted)
                {
                    // Each created variable is wrapped in an EditVariable before it is handed to
                    // subscribers.
                    IList<EditVariablesAction_Insert.EditVariable> newVarsSerialized = new List<EditVariablesAction_Insert.EditVariable>();
                    foreach (IECObjectVariable newVariable in newVariables)
                        newVarsSerialized.Add(new EditVariablesAction_Insert.EditVariable(newVariable));

                    if (VarInserted != null)
                        VarInserted(this, new InsertVariableEventArgs(newVarsSerialized));
                }
            }
            catch (Exception E)
            {
                MPErrorReport.ReportError(Window.GetWindow(PlacementTarget), Localizable.TitleError, E);
            }
            finally
            {
                // Once creation has succeeded, the popup closes even if a VarInserted handler
                // throws.
                ForceClose(false);
            }
        }

        private void OnVarPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // In single mode, the name is re-checked only when DisplayName changes. In range mode,
            // it is also re-checked when the range flag or the range changes, but only while the
            // count fits the batch limit. For example, a range of 1 to 5 gives 5 variables, which
            // must be at most MaxNumberOfBatchVars. A change to InitialValue re-checks the initial
            // value instead.
            if ((!__editor.IsVariablesRange && e.PropertyName == nameof(DeclareVariable.DisplayName)) ||
            (__editor.IsVariablesRange &&
            (e.PropertyName == nameof(DeclareVariable.DisplayName) || e.PropertyName == nameof(DeclareVariable.IsVariablesRange) || e.PropertyName == nameof(DeclareVariable.Range)) &&
            DeclareVariable.Range.RangeTo - DeclareVariable.Range.RangeFrom + 1 <= SharedLib_SettingsProxy.Default.MaxNumberOfBatchVars))
                ValidateName();
            else if (e.PropertyName == nameof(DeclareVariable.InitialValue))
                ValidateInitialValue();
        }

        /// <summary>
        /// Checks if the variable type is valid
        /// </summary>
        /// <returns>True if variable type is valid otherwise false.</returns>
        private bool ValidateVariableType()
        {
            // An empty or whitespace message from the editor means the type is valid.
            _variableTypeError = __editor.ValidateVaribaleType();
            if (!string.IsNullOrWhiteSpace(_variableTypeError))
            {
                __content.Header.ShowErrorToolTip(_variableTypeError);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks if the initial value is valid for variable type.
        /// </summary>
        /// <returns>True if initial value is valid otherwise false</returns>
        private bool ValidateInitialValue()
        {
            // An empty initial value is always accepted, and it clears any error tooltip.
            if (string.IsNullOrWhiteSpace(__editor.InitialValue))
            {
                __content.Header.HideErrorToolTip();
                return true;
            }

            var type = Global.SystemDataTypes.GetTypeByName(__editor.VariableType);
            // If the type name is not found among the system data types, type is null. The
            // comparison is then not false, so the value passes.
            if (type?.IsExpressionValid(__editor.InitialValue) == false)
            {
                _initialValueError = string.Format(Localizable.StrInitialValueIsNotValidForType_0_, __editor.VariableType);
                __content.Header.ShowErrorToolTip(_initialValueError);
                return false;
            }

            _initialValueError = string.Empty;
            __content.Header.HideErrorToolTip();
            return true;
        }

        /// <summary>
        /// Checks if the new variable name is valid. The error message is stored in _nameError.
        /// </summary>
        /// <returns>True if name is valid otherwise false.</returns>
        private bool ValidateName()
        {
            // A reversed range, or one with more variables than the batch limit allows, fails
            // without showing a tooltip.
            if ((__editor.IsVariablesRange && DeclareVariable.Range.RangeFrom > DeclareVariable.Range.RangeTo) ||
                (__editor.IsVariablesRange && DeclareVariable.Range.RangeTo - DeclareVariable.Range.RangeFrom + 1 > SharedLib_SettingsProxy.Default.MaxNumberOfBatchVars))
                //can happen if user delete text from RangeTo text box
                return false;

            // In single mode, the loop runs once with the plain name. In range mode, each index is
            // appended to the name; for example, "Motor" with a range of 1 to 3 checks Motor1,
            // Motor2 and Motor3. The first invalid name stops the loop and its message is shown.
            int i = DeclareVariable.Range.RangeFrom;
               do
               {
                 string displayName = __editor.DisplayName;
                   if (__editor.IsVariablesRange)
                   {
                     displayName += i;
                     i++;
                   }
                   _nameError = ServiceManager.GetService<IECNameGenerator>().ValidateNewVariableName(null, displayName, _project, __editor.Group);
                 if (!string.IsNullOrEmpty(_nameError))
                   {
                     __content.Header.ShowErrorToolTip(_nameError);
                     return false;
                   }
               } while (__editor.IsVariablesRange && i <= DeclareVariable.Range.RangeTo);

            __content.Header.HideErrorToolTip();
            return true;
        }

        private bool ValidateRangeElement(TextBoxWithUpDownLinearInt rangeElement)
        {
            // This reads the WPF validation errors attached to the range text box and shows the
            // content of the first one.
            if (Validation.GetHasError(rangeElement))
            {
                var ve = Validation.GetErrors(rangeElement).ToList().FirstOrDefault();
                string error = ve.ErrorContent.ToString();
                __content.Header.ShowErrorToolTip(error);
                return false;
            }

            __content.Header.HideErrorToolTip();
            return true;
        }

        private bool HasFreeBindingSpace()
        {
            if (__editor != null)
            {
                // The space required is the editor's size times the number of variables. For
                // example, a size of 4 with a range of 2 to 5 gives 4 variables, so 16 is
                // requested. Outside range mode, or when the range is reversed, the count is 1.
                int rangeCount = 1;
                if (__editor.IsVariablesRange && DeclareVariable.Range.RangeTo >= DeclareVariable.Range.RangeFrom)
                    rangeCount = DeclareVariable.Range.RangeTo - DeclareVariable.Range.RangeFrom + 1;
                Tuple<bool, string> isBindingFree = __editor.HasFreeBindingSpace(__editor.Size * rangeCount, __editor.Size, Localizable.StrCannotCreateVariable_s_, false);
                // Item1 tells whether there is enough space, and Item2 holds the message to show
                // when there is not.
                if (!isBindingFree.Item1)
                {
                    __content.Header.ShowErrorToolTip(isBindingFree.Item2);
                    return false;
                }

                __content.Header.HideErrorToolTip();
            }

            return true;
        }
    }
}
