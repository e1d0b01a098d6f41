/*
 * Hosts the WPF editor in which a designer picks and edits one motion-coordinator data source
 * (MCSourceBase) for an HMI binding. A source is created from a type chosen in a context menu or
 * by a key gesture. It is stored in the MCSource dependency property and handed to a
 * ValidationHost, which also receives the attached validator, the context control name and the
 * EditableOnly flag. After creation, a background dispatch opens the dropdown for the new source's
 * first field. The remaining handlers serve the per-source data templates: Loaded handlers fill
 * menus from the validator's MC object, Click handlers write the choice into the data-context
 * source and revalidate it, and the Verify_ methods check typed numbers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
using static Jalvador.CommunicationsLibrary.EDPROG;
using Jalvador.HMIComponents;
using Jalvador.TGDLib;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using U = Jalvador.SharedLibrary.UIExtensions;

namespace Jalvador.PlugIns.HMIDesigner
{
    public partial class BindingMCSourceControl : UserControl, IDefaultFocusProvider
    {
        #region Dependency properties

        /// <summary>
        /// Owner type shared by every Register and OverrideMetadata call in this class.
        /// </summary>
        private static Type MyType = typeof(BindingMCSourceControl);

        /// <summary>
        /// When set, it is copied into the hosted source and into each newly created one, and it
        /// narrows the lists asked of the validator's MC object to editable entries. It also makes
        /// a new digital I/O source start as OUT.
        /// </summary>
        public static readonly DependencyProperty EditableOnlyProperty = DependencyProperty.Register(
                                                              nameof(EditableOnly), typeof(bool), MyType,
                                                              new FrameworkPropertyMetadata(BoxedBool.False,
                                                                                            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                                            EditableOnlyChangedCallback)
                                                              );

        public bool EditableOnly
        {
            get => (bool)GetValue(EditableOnlyProperty);
            set => SetValue(EditableOnlyProperty, BoxedBool.Box(value));
        }

        public static readonly DependencyProperty NoBitSelectionProperty = DependencyProperty.Register(
                                                              nameof(NoBitSelection), typeof(bool), MyType,
                                                              new FrameworkPropertyMetadata(BoxedBool.False,
                                                                                            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool NoBitSelection
        {
            get => (bool)GetValue(NoBitSelectionProperty);
            set => SetValue(NoBitSelectionProperty, BoxedBool.Box(value));
        }

        /// <summary>
        /// Default value is the localized prompt asking the user to click to select a source.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
                                                                   nameof(Text), typeof(string), MyType,
                                                                   new FrameworkPropertyMetadata(Properties.Localizable.StrClickToSelectMCSource,
                                                                                               FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
                                                                   );

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Types passed to GetMCSourceTypes to leave them out of the offered source types. The
        /// property is registered as Type[], while its CLR wrapper exposes IList&lt;Type&gt;.
        /// </summary>
        public static readonly DependencyProperty IgnoreProperty = DependencyProperty.Register(
                                                             nameof(Ignore), typeof(Type[]), MyType,
                                                             new FrameworkPropertyMetadata(null,
                                                                                           FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
                                                             );

        public static readonly DependencyProperty ContextControlNameProperty = DependencyProperty.Register(
                                                             nameof(ContextControlName), typeof(string), MyType,
                                                             new FrameworkPropertyMetadata(null, ContextControlNameChangedCallback));

        public string ContextControlName
        {
            get => (string)GetValue(ContextControlNameProperty);
            set => SetValue(ContextControlNameProperty, value);
        }

        /// <summary>
        /// Forwards each new context control name to _host so later validation runs against that
        /// control.
        /// </summary>
        private static void ContextControlNameChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BindingMCSourceControl target)
                target._host.ContextControlName = target.ContextControlName;
        }

        public IList<Type> Ignore
        {
            get => (IList<Type>)GetValue(IgnoreProperty);
            set => SetValue(IgnoreProperty, value);
        }

        /// <summary>
        /// Pushes the new flag into the source already hosted and revalidates it. With no hosted
        /// source nothing is revalidated; the flag is applied later by MCSourceChangedCallback or
        /// GetMCSourceFromKeyGesture/GetMCSourceFromType.
        /// </summary>
        private static void EditableOnlyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BindingMCSourceControl target)
            {
                if (target._host.Hosted is MCSourceBase mcs)
                {
                    mcs.EditableOnly = target.EditableOnly;
                    target._host.SafeSelfValidate();
                }
            }
        }

        #region MCSource dependency property

        /// <summary>
        /// Two-way bound current source. Null means none is chosen, which is the only state in
        /// which OnPreviewKeyDown lets a key gesture create one.
        /// </summary>
        public MCSourceBase MCSource
        {
            get => GetValue(MCSourceProperty) as MCSourceBase;
            set => SetValue(MCSourceProperty, value);
        }

        public static readonly DependencyProperty MCSourceProperty = DependencyProperty.Register(
                                                                nameof(MCSource), typeof(MCSourceBase), MyType,
                                                                new FrameworkPropertyMetadata(null,
                                                                                              FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                                              MCSourceChangedCallback)
                                                                );

        /// <summary>
        /// Copies EditableOnly into the incoming source before it is hosted, so validation sees the
        /// current mode; a null value simply clears the host.
        /// </summary>
        private static void MCSourceChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BindingMCSourceControl target)
            {
                var mcs = e.NewValue as MCSourceBase;
                if (mcs != null)
                    mcs.EditableOnly = target.EditableOnly;
                target._host.Hosted = mcs;
            }
        }

        #endregion MCSource dependency property

        /// <summary>
        /// Static setup: hooks the attached validator property so each change reaches _host, and
        /// fills s_BitIndices for the bit selection menu.
        /// </summary>
        static BindingMCSourceControl()
        {
            ValidatorHelper.ValidatorProperty.OverrideMetadata(MyType, 
                                                 new FrameworkPropertyMetadata(ValidatorChangedCallback));

            // 33 entries, from MaxBitIndex 31 plus two: slot 0 holds -1 and slots 1 to 32 hold 0
            // to 31, so s_BitIndices[5] is 4.
            s_BitIndices = new int[MaxBitIndex + 2];
            for (int i = 0; i <= MaxBitIndex; i++)
                s_BitIndices[i + 1] = i;

            s_BitIndices[0] = -1;
        }

        /// <summary>
        /// Runs for each change of the validator attached to this control; _host keeps the new
        /// validator (null when the value is not an IValidatorInEditorContext) and revalidates the
        /// hosted source against it.
        /// </summary>
        private static void ValidatorChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BindingMCSourceControl target)
            {
                target._host.Validator = e.NewValue as IValidatorInEditorContext;
                target._host.SafeSelfValidate();
            }
        }

        /// <summary>
        /// Implements IDefaultFocusProvider: prefers the element already holding focus inside the
        /// hosted content, then that content's own default focus target, and otherwise this
        /// control.
        /// </summary>
        public IInputElement FocusTarget
        {
            get
            {
                // Jump beyond the first ContentPresenter (which is for our own template)
                var cp = this.FindVisualChildByType<ContentPresenter>();

                // We want to go beyond only if there's something there
                if (cp is not null && cp.Content is not null)
                {
                    // Try to find the focusable element (or a provider thereof) inside the content presenter
                    if (cp.FindVisualChildByType<FrameworkElement>() is FrameworkElement f)
                    {
                        if (FocusManager.GetFocusedElement(f) is IInputElement focused)
                            return focused;

                        if (f is IDefaultFocusProvider p)
                            return p.FocusTarget;
                    }
                }

                // Finally default to ourselves
                return this;
            }
        }

        /// <summary>
        /// Shared validation state: the hosted source, the validator and the context control name
        /// are all fed into it by the property callbacks above, each followed by SafeSelfValidate
        /// where the callback calls it.
        /// </summary>
        readonly ValidationHost<MCSourceBase> _host = new ValidationHost<MCSourceBase>();

        #endregion Dependency properties

        #region Constructors, destructors, initialization, IDisposable implementation

        /// <summary>
        /// Helpers built from the menu resources in the constructor;
        /// ProgramVariableContextMenu_Loaded chooses among the plain, error and
        /// program-not-compiled helpers, and every other menu uses the plain one.
        /// </summary>
        ContextMenuEmptySourceHelper _cmEmptySourceHelper;
        ContextMenuEmptySourceHelper _cmEmptySourceErrorHelper;
        MenuItem _cmEmptySourceError;
        ContextMenuEmptySourceHelper _cmEmptySourceProgramNotCompiled;

        /// <summary>
        /// The resource lookups need InitializeComponent to have run, so the helpers are built
        /// after it. The error helper wraps the single error MenuItem, so changing that item's
        /// Header later changes what the error helper shows.
        /// </summary>
        public BindingMCSourceControl()
        {
            FocusManager.SetIsFocusScope(this, true);
            InitializeComponent();
            _cmEmptySourceHelper = new ContextMenuEmptySourceHelper(this.Resources["EmptyContextMenu"] as IEnumerable);
            _cmEmptySourceProgramNotCompiled = new ContextMenuEmptySourceHelper(this.Resources["EmptyContextMenuProgramNotCompiled"] as IEnumerable);
            _cmEmptySourceError = this.Resources["EmptyContextMenuItemError"] as MenuItem;
            _cmEmptySourceErrorHelper = new ContextMenuEmptySourceHelper(new object[] { _cmEmptySourceError });
        }

        /// <summary>
        /// Common entry for the menu handlers. It runs action only when the menu has a validator
        /// attached, its PlacementTarget is a FrameworkElement and that element's DataContext is a
        /// T; in every other case, including a null menu, it returns silently. The validator comes
        /// from the menu, the source from the element the menu is placed on.
        /// </summary>
        internal static void ExecuteWithValidator<T>(ContextMenu cm, Action<IValidatorInEditorContext, T> action) where T : class
        {
            if (cm == null)
                return;
                        
            IValidatorInEditorContext v = ValidatorHelper.GetValidator(cm);
            if (v == null)
                return;

            if (!(cm.PlacementTarget is FrameworkElement fe))
                return;

            T ea = fe.DataContext as T;
            if (ea == null)
                return;

            action(v, ea);

        }

        /// <summary>
        /// Checks a number typed for a source of type T (the editor's data context) with the
        /// validator of the editor; errorString gets message when check refuses it. Without a
        /// validator or such a source there is nothing to check.
        /// </summary>
        private static bool VerifyValueForMCSource<T>(object sender, int value, string message, Func<IValidatorInEditorContext, int, bool> check, ref string errorString) where T : class
        {
            // errorString is written only when the check runs; a passing check sets it to null,
            // while the early return leaves it as the caller passed it.
            var d = sender as DependencyObject;
            var v = d?.GetValidator();
            if (v == null || !((d as FrameworkElement)?.DataContext is T))
                return true;
            bool valid = check(v, value);
            errorString = valid ? null : message;
            return valid;
        }
        
        /// <summary>
        /// Scans the offered types for the first whose KeyBinding key equals the pressed key and
        /// creates a source from it, anchoring any error tooltip on this control. With no validator
        /// BindingTypes is null and nothing matches.
        /// </summary>
        bool GetMCSourceFromKeyGesture(Key key, out MCSourceBase mcs)
        {
            if (BindingTypes != null)
            {
                foreach (var e in BindingTypes)
                {
                    if (e.KeyBinding != null && e.KeyBinding.Key == key)
                        return GetMCSourceFromType(e, this, out mcs);
                }
            }

            mcs = null;
            return false;
        }

        /// <summary>
        /// A key gesture creates a source only while none is set and the DirectEdit setting is off;
        /// the event is then marked handled, otherwise normal key handling runs.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (MCSource == null && !Properties.Settings.Default.DirectEdit && GetMCSourceFromKeyGesture(e.Key, out var mcs))
            {
                MCSource = mcs;
                e.Handled = true;
            }
            else
                base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Same gesture lookup while the type menu is open; a match closes the menu before the new
        /// source is assigned.
        /// </summary>
        private void OnMotionCoordinatorSources_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!(sender is ContextMenu mnu))
                return;

            if (GetMCSourceFromKeyGesture(e.Key, out var mcs))
            {
                mnu.IsOpen = false;
                e.Handled = true;
                MCSource = mcs;
            }
        }

        #endregion Constructors, destructors, initialization, IDisposable implementation

        /// <summary>
        /// Recomputed on each read from the attached validator and filtered by Ignore; null when no
        /// validator is attached.
        /// </summary>
        public IEnumerable<TypeUIInfo> BindingTypes
        {
            get
            {
                if (ValidatorHelper.GetValidator(this) is IValidatorInEditorContext v)
                    return v.GetMCSourceTypes(Ignore);
                return null;
            }
        }

        /// <summary>
        /// Refreshes the type list each time the menu loads, so it follows the current validator
        /// and Ignore.
        /// </summary>
        private void OnMotionCoordinatorSource_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is ContextMenu cm)
                cm.ItemsSource = BindingTypes;
        }

        /// <summary>
        /// Click on an entry of the type menu. The entry's data context must be a TypeUIInfo whose
        /// type derives from MCSourceBase, and CommandParameter must be the menu itself, whose
        /// PlacementTarget anchors any error tooltip.
        /// </summary>
        private void OnMotionCoordinatorSource_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem mi))
                return;

            var t = mi.DataContext as TypeUIInfo;
            if (t == null || t.Type == null || !t.Type.IsSubclassOf(typeof(MCSourceBase)))
                return;

            var mcn = mi.CommandParameter as ContextMenu;
            if (mcn == null)
                return;

            bool created = GetMCSourceFromType(t, mcn.PlacementTarget, out var mcs);
            // Entries that stay open on click would leave the menu up, so it is closed here
            // whether or not a source was created.
            if (mi.StaysOpenOnClick)
                mcn.IsOpen = false;

            if (created)
            {
                MCSource = mcs;
                // A successful creation chains straight into the dropdown for the new source's
                // first field.
                TryOpenNextContextMenu();
            }
        }

        /// <summary>
        /// Works only when the first ContentPresenter is found and no ContentTemplate is set. The
        /// work is posted at Background priority so the data template for the just-assigned source
        /// has had a chance to build its visual tree; if the presenter still has no children,
        /// nothing opens. Each call checks the source type, so only dropdowns whose type matches
        /// MCSource open, for example ddbVarName for a program variable.
        /// </summary>
        public void TryOpenNextContextMenu()
        {
            var cpMC = this.FindVisualChildByType<ContentPresenter>(false);
            if (cpMC != null && ContentTemplate == null)
            {
                this.Dispatcher.BeginInvoke(
                      System.Windows.Threading.DispatcherPriority.Background,
                      (Action)(() =>
                      {
                          if (VisualTreeHelper.GetChildrenCount(cpMC) == 0)
                              return;

                          OpenDropDownBtnContextMenu<MCSourceToProgramVariable>(cpMC, "ddbVarName");
                          OpenDropDownBtnContextMenu<MCSourceToAxis>(cpMC, "ddbAxisParam");
                          OpenDropDownBtnContextMenu<MCSourceToIN_OUT>(cpMC, "ddbIOType");
                          OpenDropDownBtnContextMenu<MCSourceToAIN>(cpMC, "ddbIOType");
                          OpenDropDownBtnContextMenu<MCSourceToDV_XXX>(cpMC, "ddbDV_Name");
                          OpenDropDownBtnContextMenu<MCSourceToProcessVariable>(cpMC, "ddbParamName");
                          OpenDropDownBtnContextMenu<MCSourceToPortVariable>(cpMC, "ddbParamName");
                          OpenDropDownBtnContextMenu<MCSourceToSlotVariable>(cpMC, "ddbParamName");
                          OpenDropDownBtnContextMenu<MCSourceToSystemVariable>(cpMC, "ddbParamName");
                          OpenDropDownBtnContextMenu<MCSourceToFixedControlProperty>(cpMC, "ddbControlName");
                      }));
            }
        }

        /// <summary>
        /// Finds the data template registered in this control's resources under the DataTemplateKey
        /// of MCSourceType, looks up the named DropDownButton in the template instance inside cpMC,
        /// and opens its context menu below the button. Nothing happens if MCSource is not of that
        /// type or the button is not found.
        /// </summary>
        void OpenDropDownBtnContextMenu<MCSourceType>(ContentPresenter cpMC, String ddbName) where MCSourceType : MCSourceBase
        {
            if (MCSource is MCSourceType)
            {
                var key = new DataTemplateKey(typeof(MCSourceType));
                var dataTemplate = Resources[key] as DataTemplate;
                var ddb = dataTemplate?.FindName(ddbName, cpMC) as DropDownButton;
                if (ddb != null)
                {
                    ddb.ContextMenu.PlacementTarget = ddb;
                    ddb.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                    ddb.ContextMenu.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Returns false with mcs null when the chosen type is already in use, so the current
        /// source keeps its settings. For program variables this holds only if the program name in
        /// t.Text is also the same, so picking another program creates a new source. Otherwise it
        /// creates an instance of t.Type through its parameterless constructor and carries over
        /// EditableOnly.
        /// </summary>
        bool GetMCSourceFromType(TypeUIInfo t, UIElement errorTooltipPlacement, out MCSourceBase mcs)
        {
            if (MCSource != null && MCSource.GetType() == t.Type)
            {
                var ms = MCSource as MCSourceToProgramVariable;
                if (ms == null || ms.ProgramName == t.Text)
                {
                    mcs = null;
                    return false;
                }
            }

            MCSourceBase newBinding = Activator.CreateInstance(t.Type) as MCSourceBase;
            newBinding.EditableOnly = EditableOnly;

            var mcsv = newBinding as MCSourceToProgramVariable;
            if (mcsv != null)
            {
                mcsv.ProgramName = t.Text;
                var validator = ValidatorHelper.GetValidator(this);
                // A program variable source needs a compiled program: with a validator present and
                // the program not compiled, an auto-closing error tooltip appears at
                // errorTooltipPlacement and no source is returned.
                if (validator != null && !validator.MC.IsProgramCompiled(t.Text, true))
                {
                    ErrorTooltip.ShowAndAutoClose(errorTooltipPlacement, Properties.Localizable.StrProgramIsNotCompiledOrHasErrors, false, 2500);

                    mcs = null;
                    return false;
                }
            }

            var mis = newBinding as MCSourceToIN_OUT;
            // In EditableOnly mode a new digital I/O source starts as OUT.
            if (mis != null && EditableOnly)
                mis.IOType = MCSourceToIN_OUT.DigitalIOType.OUT;

            mcs = newBinding;
            return true;
        }

        /// <summary>
        /// Sets the clicked variable on the source, passing true as the second argument when the
        /// variable's type carries the _F_Array flag, then revalidates against the context control.
        /// </summary>
        private void OnProgramVariable_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem mi && mi.DataContext is VariableEntry variable)
            {
                ExecuteWithValidator<MCSourceToProgramVariable>(mi.CommandParameter as ContextMenu, (v, mcs) =>
                {
                    mcs.SetVariable(variable, variable.type.HasFlag(VariableType._F_Array));
                    mcs.ValidateAgainst(v, this.ContextControlName);
                });
            }
        }

        /// <summary>
        /// Entries of the array submenu carry an ArrayVariableDataContext; Apply writes the
        /// variable and its access mode, and marking the event handled stops the bubbling Click
        /// here.
        /// </summary>
        private void OnProgramVariableIndexedAccess_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem mi)
            {
                if (!(mi.DataContext is ArrayVariableDataContext c))
                    return;

                c.Apply();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Menu model for one array variable in one access mode: indexedAccess true for access to
        /// an element, false for the whole array. UIHeader is the text shown, and UIItemChecked
        /// tells whether the current target already matches this entry.
        /// </summary>
        public class ArrayVariableDataContext
        {
            VariableEntry _var;
            MCSourceToProgramVariable _target;
            bool _indexedAccess;
            string _uiHeader;

            public ArrayVariableDataContext(VariableEntry var, bool indexedAccess, MCSourceToProgramVariable target, string uiHeader)
            {
                _var = var;
                _indexedAccess = indexedAccess;
                _target = target;
                _uiHeader = uiHeader;
            }

            public string UIHeader
            {
                get => _uiHeader;
            }

            /// <summary>
            /// True when the target holds this variable and the mode agrees with ArrayIndex:
            /// indexed mode with an index set, or whole-array mode with no index. The ^ binds
            /// tighter than &amp;&amp;, so the XOR is evaluated first. Without a target, the
            /// indexed entry reads as checked and the whole-array entry does not.
            /// </summary>
            public bool UIItemChecked
            {
                get
                {
                    if (_target != null)
                        return _target.VariableName == _var.name && _indexedAccess ^ (_target.ArrayIndex == null);
                    else
                        return _indexedAccess;
                }
            }

            /// <summary>
            /// Requires a target; writes the variable together with this entry's access mode.
            /// </summary>
            public void Apply()
            {
                _target.SetVariable(_var, _indexedAccess);
            }
        }

        /// <summary>
        /// Tag carries whether this entry's variable is the one currently selected on the source.
        /// Disabled entries and entries without a VariableEntry keep their Tag. The validator and
        /// source are reached through the nearest ContextMenu ancestor.
        /// </summary>
        private void ProgramVariableMenuItem_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is not MenuItem mi || !mi.IsEnabled)
                return;

            if (mi.DataContext is not VariableEntry var)
                return;

            ExecuteWithValidator<MCSourceToProgramVariable>(mi.FindVisualParent<ContextMenu>(int.MaxValue), (v, mcs) =>
            {
                mi.Tag = BoxedBool.Box(var.name == mcs.VariableName); 
            });
        }

        /// <summary>
        /// Fetches the variable list in every case and chooses which helper fills the menu with it.
        /// The not-compiled helper is used when the program is not compiled, and the error helper,
        /// its single item titled with the error text, when the program is compiled but yields no
        /// variables along with a message. Every other case uses the plain helper.
        /// </summary>
        private void ProgramVariableContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            var cm = sender as ContextMenu;

            ExecuteWithValidator<MCSourceToProgramVariable>(cm, (v, mcs) =>
            {
                IValidatorInEditorContext ctx = ValidatorHelper.GetValidator(cm);
                bool programCompiled = ctx != null ? ctx.MC.IsProgramCompiled(mcs.ProgramName, false) : false;
                string excMessage = String.Empty;

                var varList = v.MC.GetProgramVariables(mcs.ProgramName, out excMessage);
                if (programCompiled)
                {
                    if (varList == null || !varList.Any())
                    {
                        if (!String.IsNullOrEmpty(excMessage))
                        {
                            _cmEmptySourceError.Header = excMessage;
                            _cmEmptySourceErrorHelper.SetItemsSource<VariableEntry>(cm, varList);
                        }
                        else
                            _cmEmptySourceHelper.SetItemsSource<VariableEntry>(cm, varList);
                    }
                    else
                        _cmEmptySourceHelper.SetItemsSource<VariableEntry>(cm, varList);
                }
                else
                    _cmEmptySourceProgramNotCompiled.SetItemsSource <VariableEntry>(cm, varList);

            });

        }

        /// <summary>
        /// Drops the items when the menu closes; ProgramVariableContextMenu_Loaded fills them
        /// again.
        /// </summary>
        private void ProgramVariableContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            (sender as ContextMenu).ItemsSource = null;
        }

        /// <summary>
        /// Checks typed index text against the declared shape of the program variable, after
        /// splitting it with DefaultElementSeparator. Without a validator or a program variable
        /// source the value passes. A variable that cannot be found fails with the lookup message,
        /// or a generic one when that is empty.
        /// </summary>
        private bool Verify_ArrayIndexValue(object sender, string value, ref string errorString)
        {
            if (sender is FrameworkElement sfe)
            {
                if (sfe.DataContext is MCSourceToProgramVariable scpg)
                {
                    var v = ValidatorHelper.GetValidator(sfe);
                    if (v != null)
                    {
                        string excMessage = string.Empty;
                        var varEntry = v.MC.GetProgramVariable(scpg.ProgramName, scpg.VariableName, out excMessage);
                        if (varEntry != null)
                        {
                            int[] iVal = MCSourceToProgramVariable.StringToArray(value, MCSourceToProgramVariable.DefaultElementSeparator);
                            int errPos;
                            if (varEntry.CheckVarIndexValidity(iVal, out errPos) == false)
                            {
                                // A negative errPos means the index count itself is wrong and the
                                // message shows the expected form. Otherwise the message is
                                // 1-based in position and 0-based in bounds: errPos 1 with
                                // dimension sizes {4, 10} reports index 2 in range 0 to 9, and a
                                // variable without dimension sizes uses length - 1 as the upper
                                // bound.
                                if (errPos < 0)
                                {
                                    // Builds the expected form: for 2 dimensions the builder holds
                                    // (i1,i2, and replacing the last comma gives (i1,i2).
                                    int dimInNum = varEntry.GetIndexArrayLength();
                                    StringBuilder sb = new StringBuilder(dimInNum * 4 + 2);
                                    sb.Append('(');
                                    for (int i = 1; i <= dimInNum; ++i)
                                    {
                                        sb.Append('i');
                                        sb.Append(i.ToString());
                                        sb.Append(',');
                                    }
                                    sb[sb.Length - 1] = ')';
                                    errorString = string.Format(Properties.Localizable.StrIndexingShouldBeInFormatX,
                                                                sb.ToString());
                                }
                                else
                                    errorString = string.Format(Properties.Localizable.StrIndexXShouldBeInRangeYZ,
                                                                errPos + 1,
                                                                0,
                                                                varEntry.dimension_size != null ?
                                                                varEntry.dimension_size[errPos] - 1 :
                                                                varEntry.length - 1);
                                return false;
                            }
                            return true;
                        }
                        // Reached when the variable lookup returned null.
                        errorString = String.IsNullOrEmpty(excMessage) ? Properties.Localizable.StrVariableNotFound : excMessage;
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Offers the MC object's program names, only when the menu sits on a program variable
        /// source.
        /// </summary>
        private void ProgramNameContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            var cm = sender as ContextMenu;

            ExecuteWithValidator<MCSourceToProgramVariable>(cm, (v, mcs) =>
            {
                _cmEmptySourceHelper.SetItemsSource<string>(cm, v.MC.ProgramNames);
             });
        }

        /// <summary>
        /// Only the program name is set here; the source is then revalidated against the context
        /// control.
        /// </summary>
        private void OnProgramName_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem mi)
            {
                if (!(mi.DataContext is string n))
                    return;

                ExecuteWithValidator<MCSourceToProgramVariable>(mi.CommandParameter as ContextMenu, (v, ea) =>
                {
                    ea.ProgramName = n;
                    ea.ValidateAgainst(v, this.ContextControlName);
                });
            }
        }

        /// <summary>
        /// Process IDs come from GetProcessIDs(true) and fill the menu only when the placement
        /// target's data context is a program variable source.
        /// </summary>
        private void ProcessIdContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            var cm = sender as ContextMenu;

            ExecuteWithValidator<MCSourceToProgramVariable>(cm, (v, mcs) =>
            {
                _cmEmptySourceHelper.SetItemsSource<int>(cm, v.MC.GetProcessIDs(true));
            });
        }

        /// <summary>
        /// The clicked entry's data context must be a boxed int process ID.
        /// </summary>
        private void OnProcessId_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem mi)
            {
                if (mi.DataContext is int pid)
                {
                    ExecuteWithValidator<MCSourceToProgramVariable>(mi.CommandParameter as ContextMenu, (v, ea) =>
                    {
                        ea.ProcessNumber = pid;
                        ea.ValidateAgainst(v, this.ContextControlName);
                    });
                }
            }
        }

        /// <summary>
        /// Shared by the process, port, slot, global and axis parameter menus: any source deriving
        /// from MCSourceToSystemVariableBase gets the clicked name and is revalidated. For an axis
        /// source with a valid name, the name is recorded in AxisParametersUsage with a flag that
        /// is true when the parameter is not editable. That usage feeds the item lists read by
        /// AxisParametersContextMenu_Loaded.
        /// </summary>
        void SetSysVariable(object sender)
        {
            if (sender is MenuItem mi)
            {
                if (!(mi.DataContext is string n))
                    return;

                ExecuteWithValidator<MCSourceToSystemVariableBase>(mi.CommandParameter as ContextMenu, (v, ea) =>
                {
                    ea.SysVariableName = n;
                    ea.ValidateAgainst(v, this.ContextControlName);
                    if (ea is MCSourceToAxis mca && mca.HasValidSysVariableName)
                    {
                        AxisParametersUsage.Instance.RegisterUsage(mca.SysVariableName, !mca.IsEditable);
                    }
                });
            }
        }

        private void OnProcessSystemVariable_Click(object sender, RoutedEventArgs e)
        {
            SetSysVariable(sender);
        }

        /// <summary>
        /// Offers the PROC group of system variables, narrowed by EditableOnly, for a process
        /// variable source.
        /// </summary>
        private void ProcessSystemVariableContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            var cm = sender as ContextMenu;

            ExecuteWithValidator<MCSourceToProcessVariable>(cm, (v, ea) =>
            {
                _cmEmptySourceHelper.SetItemsSource<string>(cm, v.MC.GetSystemVariables("PROC", EditableOnly));
            });
        }

        /// <summary>
        /// Typed process numbers are accepted only when the MC object calls them valid; other
        /// source types pass unchecked.
        /// </summary>
        private bool Verify_ProcessID(object sender, int value, ref string errorString)
        {
            return VerifyValueForMCSource<MCSourceToProcessVariable>(sender, value,
                                                                     Properties.Localizable.MsgInvalidProcessID,
                                                                     (v, vl) => v.MC.IsProcessIDValid(vl),
                                                                     ref errorString);
        }

        private void OnPortSystemVariable_Click(object sender, RoutedEventArgs e)
        {
            SetSysVariable(sender);
        }

        /// <summary>
        /// Same pattern as the process menu, with the PORT group for a port variable source.
        /// </summary>
        private void PortSystemVariableContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            var cm = sender as ContextMenu;

            ExecuteWithValidator<MCSourceToPortVariable>(cm, (v, ea) =>
            {
                _cmEmptySourceHelper.SetItemsSource<string>(cm, v.MC.GetSystemVariables("PORT", EditableOnly));
            });
        }

        /// <summary>
        /// Port numbers follow the same rule, checked only for a port variable source.
        /// </summary>
        private bool Verify_PortNumber(object sender, int value, ref string errorString)
        {
            return VerifyValueForMCSource<MCSourceToPortVariable>(sender, value,
                                                                  Properties.Localizable.MsgInvalidPortNumber,
                                                                  (v, vl) => v.MC.IsPortValid(vl),
                                                                  ref errorString);
        }

        private void OnSlotSystemVariable_Click(object sender, RoutedEventArgs e)
        {
            SetSysVariable(sender);
        }

        /// <summary>
        /// Same pattern again, with the SLOT group for a slot variable source.
        /// </summary>
        private void SlotSystemVariableContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            var cm = sender as ContextMenu;

            ExecuteWithValidator<MCSourceToSlotVariable>(cm, (v, ea) =>
            {
                _cmEmptySourceHelper.SetItemsSource<string>(cm, v.MC.GetSystemVariables("SLOT", EditableOnly));
            });
        }

        private bool Verify_SlotNumber(object sender, int value, ref string errorString)
        {
            return VerifyValueForMCSource<MCSourceToSlotVariable>(sender, value,
                                                                  Properties.Localizable.MsgInvalidSlotNumber,
                                                                  (v, vl) => v.MC.IsSlotValid(vl),
                                                                  ref errorString);
        }

        /// <summary>
        /// The VR, HMI local variable, TABLE, IN, AIN, axis and device channel checks below follow
        /// this pattern: each checks only when the data context is its own source type and sets its
        /// own message.
        /// </summary>
        bool Verify_VRIndex(object sender, int value, ref string errorString)
        {
            return VerifyValueForMCSource<MCSourceToVR>(sender, value,
                                                        Properties.Localizable.MsgVRIndexNotInRange,
                                                        (v, vl) => v.MC.IsVRIndexValid(vl),
                                                        ref errorString);
        }

        bool Verify_HmiLocalVarIndex(object sender, int value, ref string errorString)
        {
            return VerifyValueForMCSource<MCSourceToHmiLocalVariable>(sender, value,
                                                         Properties.Localizable.MsgHmiLocalVarIndexNotInRange,
                                                         (v, vl) => v.MC.IsHmiLocalVarIndexValid(vl),
                                                         ref errorString);
        }

        bool Verify_TABLEIndex(object sender, int value, ref string errorString)
        {
            return VerifyValueForMCSource<MCSourceToTABLE>(sender, value,
                                                           Properties.Localizable.MsgTABLEIndexNotInRange,
                                                           (v, vl) => v.MC.IsTABLEIndexValid(vl),
                                                           ref errorString);
        }

        bool Verify_INIndex(object sender, int value, ref string errorString)
        {
            return VerifyValueForMCSource<MCSourceToIN_OUT>(sender, value,
                                                            Properties.Localizable.MsgINIndexNotInRange,
                                                            (v, vl) => v.MC.IsINIndexValid(vl),
                                                            ref errorString);
        }

        private void DigitalIOType_Click(object sender, RoutedEventArgs e)
        {
            // Works for any FrameworkElement sender whose data context is a digital I/O source.
            if (sender is FrameworkElement mie && mie.DataContext is MCSourceToIN_OUT mcs)
            {
                // MenuItems should have a Tag assigned to them from DigitalIOType
                mcs.IOType = (MCSourceToIN_OUT.DigitalIOType)mie.Tag;
            }
        }

        private bool Verify_AINIndex(object sender, int value, ref string errorString)
        {
            return VerifyValueForMCSource<MCSourceToAIN>(sender, value,
                                                         Properties.Localizable.MsgAINIndexNotInRange,
                                                         (v, vl) => v.MC.IsAINIndexValid(vl),
                                                         ref errorString);
        }

        /// <summary>
        /// Analog counterpart of DigitalIOType_Click; the sender's Tag must hold an AnalogIOType.
        /// </summary>
        private void AnalogIOType_Click(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement mie && mie.DataContext is MCSourceToAIN mcs)
            {
                mcs.IOType = (MCSourceToAIN.AnalogIOType)mie.Tag;
            }
        }

        /// <summary>
        /// Stores the clicked device variable name and revalidates against the context control.
        /// </summary>
        private void OnDV_Name_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem mi)
            {
                if (!(mi.DataContext is string n))
                    return;

                ExecuteWithValidator<MCSourceToDV_XXX>(mi.CommandParameter as ContextMenu, (v, ea) =>
                {
                    ea.Name = n;
                    ea.ValidateAgainst(v, this.ContextControlName);
                });
            }
        }

        /// <summary>
        /// Device variable names come from GetDV_Names, narrowed by EditableOnly.
        /// </summary>
        private void DV_NameContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            var cm = sender as ContextMenu;

            ExecuteWithValidator<MCSourceToDV_XXX>(cm, (v, ea) =>
            {
                _cmEmptySourceHelper.SetItemsSource<string>(cm, v.MC.GetDV_Names(EditableOnly));
            });
        }

        bool Verify_DV_Channel(object sender, int value, ref string errorString)
        {
            return VerifyValueForMCSource<MCSourceToDV_XXX>(sender, value,
                                                            Properties.Localizable.StrInvalidDeviceVariableChannel,
                                                            (v, vl) => v.MC.IsDV_IndexValue(vl),
                                                            ref errorString);
        }

        /// <summary>
        /// Entries with child items are group headers and do nothing when clicked; leaf entries set
        /// the axis parameter through SetSysVariable.
        /// </summary>
        private void OnMotionCoordinatorAxisParameter_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem mi)
                if (mi.HasItems)
                    return;

            SetSysVariable(sender);
        }

        /// <summary>
        /// Builds a composite list: first the parameters recorded in AxisParametersUsage, only the
        /// editable ones when EditableOnly, then the MoreAxisParameters entry when that resource
        /// and a validator exist. The composite is assigned only when the menu is placed on an axis
        /// source.
        /// </summary>
        private void AxisParametersContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            var cm = sender as ContextMenu;

            var cc = new CollectionContainer() { Collection = EditableOnly ? AxisParametersUsage.Instance.EditableItems : AxisParametersUsage.Instance.Items };
            var axisParametersItemsSource = new CompositeCollection();
            axisParametersItemsSource.Add(cc);

            var miMore = cm.FindResource("MoreAxisParameters") as MenuItem;
            if (miMore != null)
            {
                var v = ValidatorHelper.GetValidator(cm);
                if (v != null)
                {
                    _cmEmptySourceHelper.SetItemsSource<string>(miMore, v.MC.GetSystemVariables("AXIS", EditableOnly));
                    axisParametersItemsSource.Add(miMore);
                    miMore.ItemsSource = v.MC.GetAxisParameterGroups(EditableOnly);
                }
            }

            ExecuteWithValidator<MCSourceToAxis>(cm, (v, mcs) =>
            {
                cm.ItemsSource = axisParametersItemsSource;
            });
        }

        private bool Verify_AxisIndex(object sender, int value, ref string errorString)
        {
            return VerifyValueForMCSource<MCSourceToAxis>(sender, value,
                                                          Properties.Localizable.MsgAXISIndexNotInRange,
                                                          (v, vl) => v.MC.IsAxisIndexValid(vl),
                                                          ref errorString);
        }

        private void OnGlobalSystemVariable_Click(object sender, RoutedEventArgs e)
        {
            SetSysVariable(sender);
        }

        /// <summary>
        /// Offers the Global group of system variables, narrowed by EditableOnly.
        /// </summary>
        private void GlobalSystemVariableContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            var cm = sender as ContextMenu;

            ExecuteWithValidator<MCSourceToSystemVariable>(cm, (v, ea) =>
            {
                _cmEmptySourceHelper.SetItemsSource<string>(cm, v.MC.GetSystemVariables("Global", EditableOnly));
            });
        }

        /// <summary>
        /// The clicked item is either a ControlInfo from the control list or a string from the
        /// global and tag list. Control entries with SubItems are headers and set no name. A
        /// control on another page, or a page itself, is stored with its page-qualified name, while
        /// a control on the edited page uses its plain name.
        /// </summary>
        private void OnControlName_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem mi)
            {
                var cc = mi.GetDataContext<object>();
                if (cc == null)
                    return;

                ExecuteWithValidator<MCSourceToFixedControlProperty>(mi.CommandParameter as ContextMenu, (v, ea) =>
                {
                    if (cc is DesignItem.ControlInfo si)
                    {
                        if (si.SubItems == null)
                        {
                            if (v.PageEditor.Page.Name != si.PageName || si.ComponentDescriptor.IsPage)
                                ea.ControlName = si.NameWithPage;
                            else
                                    ea.ControlName = si.Name;
                            
                        }
                    }
                    else if (cc is string cn)
                    {
                        ea.ControlName = cn;
                    }

                    // Try to keep previous property name selection
                    if (!String.IsNullOrEmpty(ea.PropertyName) &&
                        !v.HasControlProperty(ea.ControlName, ea.PropertyName, false, out var pt, null) && 
                        !v.HasControlVariable(ea.ControlName, ea.PropertyName, out pt, null))
                    {
                        // Requested control doesn't have the property we have, so must clear the property
                        ea.PropertyName = null;
                    }

                    // Validation runs after the property name has been kept or cleared, so it sees
                    // the final control and property pair.
                    ea.ValidateAgainst(v, this.ContextControlName);

                    // When choosing a new control name, the property context menu will reload so the request to open it would be too early.
                    // Dispatch to execute after this operation completes.
                    if (!ea.IsGlobalVar && !ea.AllowControlReference && String.IsNullOrEmpty(ea.PropertyName))
                    {
                        var cpMC = this.FindVisualChildByType<ContentPresenter>(false);
                        if (cpMC != null && ContentTemplate == null)
                        {
                            this.Dispatcher.BeginInvoke(
                                  System.Windows.Threading.DispatcherPriority.Background,
                                  (Action)(() =>
                                  {
                                      // Open PropertyName dropdown
                                      OpenDropDownBtnContextMenu<MCSourceToFixedControlProperty>(cpMC, "ddbPropName");
                                  }));
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Runs only when the edited page belongs directly to a RootItem. Pages without exposed
        /// content in any design of the owner are collected first so their controls are left out,
        /// together with popup pages.
        /// </summary>
        private void ControlNameContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            var cm = sender as ContextMenu;

            ExecuteWithValidator<MCSourceToFixedControlProperty>(cm, (v, ea) =>
            {
                if (v.PageEditor.Page.Owner is RootItem)
                {
                    DesignItem di = v.Design;

                    var protectedPages = new HashSet<HMIPage>();
                    foreach (DesignItem d in v.Design.Owner.Designs)
                        foreach (PageItem p in d.Pages)
                            if (!p.HasExposedContent)
                                protectedPages.Add(p.Page);

                    // Get page and page control names, except for popup pages or
                    // other pages that are not currently visible and then excluding page markers
                    // on those pages
                    var pageCtrlNames = di.GetControlList(v.PageEditor.Page,
                                                          false,
                                                          (page, cd) =>
                                                          {
                                                              if (cd.IsPopup)
                                                                  return false;

                                                              if (protectedPages.Contains(page))
                                                                  return false;

                                                              return true;
                                                          });

                    // Order: entries without SubItems before entries with them, then by name, with
                    // unnamed entries last. Example: a control Btn, a group Panel and a control
                    // Alpha come out as Alpha, Btn, Panel.
                    pageCtrlNames.Sort((x, y) =>
                    {
                        if ((x.SubItems == null) != (y.SubItems == null))
                            return (x.SubItems == null ? -1 : 1);
                        else if (x.Name != null && y.Name != null)
                            return String.Compare(x.Name, y.Name);
                        else if (x.Name != null)
                            return -1;
                        else
                            return 1;
                    });

                    // The menu list is the sorted controls followed by one nested entry holding
                    // the global names.
                    var l = new List<Object>(pageCtrlNames);

                    var globalLists = new GlobalsList(v.MC.GlobalVariables);
                    globalLists.Sort();

                    // When the design has HMI tags, the sorted tag names are inserted in front of
                    // the sorted global names, so the nested list reads tags first, then globals.
                    if (di.HmiTags.Any())
                    {
                        var tagLists = new TagList(v.MC.HmiTags);
                        tagLists.Sort();

                        // Merge Global variables with HMI tags
                        globalLists.InsertRange(0, tagLists);
                    }

                    l.Add(globalLists);

                    _cmEmptySourceHelper.SetItemsSource<Object>(cm, l);
                }
            });
        }

        /// <summary>
        /// Entries are tuples of name, type name and kind tag; only the name is stored, so the
        /// control reference entry sets an empty property name.
        /// </summary>
        private void OnPropertyName_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem mi)
            {
                var pd = mi.DataContext as Tuple<String, String, Object>;
                if (pd == null)
                    return;

                ExecuteWithValidator<MCSourceToFixedControlProperty>(mi.CommandParameter as ContextMenu, (v, ea) =>
                {
                    ea.PropertyName = pd.Item1;
                    ea.ValidateAgainst(v, this.ContextControlName);
                });
            }
        }

        /// <summary>
        /// Lists what can be bound on the chosen control, or on the context control when none is
        /// chosen. An empty-named control reference entry comes first when AllowControlReference is
        /// set, then properties sorted by name and tagged prop, then control variables sorted by
        /// name and tagged var.
        /// </summary>
        private void PropertyNameContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            var cm = sender as ContextMenu;

            ExecuteWithValidator<MCSourceToFixedControlProperty>(cm, (v, ea) =>
            {
                var ctrlName = string.IsNullOrEmpty(ea.ControlName) ? this.ContextControlName : ea.ControlName;

                List<object> l = new List<object>();

                if (ea.AllowControlReference)
                {
                    l.Add(Tuple.Create(string.Empty, "System.String", (object)"prop"));
                }

                var t = v.EnumPropertiesOfControl(ctrlName, false, "prop");

                if (t != null)
                    l.AddRange(t.OrderBy(x => x.Item1));

                var t2 = v.EnumVariablesOfControl(ctrlName, "var");
                if (t2 != null)
                {
                    l.AddRange(t2.OrderBy(x => x.Item1));
                }

                _cmEmptySourceHelper.SetItemsSource<Object>(cm, l);
            });
        }

        private void IndexControl_Loaded(object sender, RoutedEventArgs e)
        {
            // This can be not bound even with the constructor set as needed
            var ctrl = sender as InPlaceIntEditorControl;
            ctrl?.Dispatcher.BeginInvoke(new Action(() => ctrl.IsInEditMode = true)); // weird dependency property not being hooked unless done on another cycle
        }

        /// <summary>
        /// Each item's data context is an entry of s_BitIndices, so choosing the first item writes
        /// -1. The source is the data context of the enclosing ContextMenu.
        /// </summary>
        private void OnBitNumber_MenuItemClicked(object sender, RoutedEventArgs e)
        {
            int bitIndex = sender.GetDataContext<int>();
            var bitPropertyOwnerMCSource = (sender as DependencyObject).FindVisualParent<ContextMenu>(int.MaxValue).GetDataContext<MCSourceBase>();
            bitPropertyOwnerMCSource.BitNumber = bitIndex;
        }

        /// <summary>
        /// Highest selectable bit, giving bits 0 to 31; it sizes s_BitIndices and caps keyboard
        /// entry.
        /// </summary>
        private const UInt32 MaxBitIndex = 31;

        //We need to prepend array with value -1 to show nothing
        public static int[] s_BitIndices;

        /// <summary>
        /// Digits give 0 to 9, and since the letter keys follow D9 in the Key enumeration, A gives
        /// 10 up to V giving 31; W to Z exceed MaxBitIndex and are ignored. Delete clears the bit
        /// with -1. A chosen value closes the menu, and the event is not marked handled in any
        /// case.
        /// </summary>
        private void OnBitSelectMenu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var bitPropertyOwnerMCSource = sender.GetDataContext<MCSourceBase>();
            bool close = false;
            if (e.Key >= Key.D0 && e.Key <= Key.Z)
            {
                int n = (int)e.Key - (int)Key.D0;
                if (n <= MaxBitIndex)
                {
                    bitPropertyOwnerMCSource.BitNumber = n;
                    close = true;
                }
            }
            else if (e.Key == Key.Delete)
            {
                bitPropertyOwnerMCSource.BitNumber = -1;
                close = true;
            }

            if (close)
                (sender as ContextMenu).IsOpen = false;
        }

        /// <summary>
        /// Keeps the direct text editor to a single line.
        /// </summary>
        private void OnDirectTextEditor_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is DirectTextEditor dte)
                dte.MakeSingleLine();
        }

        /// <summary>
        /// List that carries a Name alongside its items; the items constructor leaves Name for the
        /// subclass to set.
        /// </summary>
        public class NamedListT<T> : List<T>
        {
            public string Name { get; set; }

            public NamedListT() : base() { }

            public NamedListT(string name) : base()
            {
                Name = name;
            }

            public NamedListT(IEnumerable<T> items) : base(items) { }
        }

        /// <summary>
        /// Global variable names, titled with the localized bind-to-global-variable text.
        /// </summary>
        public class GlobalsList : NamedListT<string>
        {
            public GlobalsList(IEnumerable<string> items) : base(items)
            {
                Name = Jalvador.SharedLibrary.Properties.Localizable.Cmd_BindToGlobalVariable;
            }
        }

        /// <summary>
        /// HMI tag names with the same localized title; ControlNameContextMenu_Loaded merges them
        /// into the front of a GlobalsList.
        /// </summary>
        public class TagList : NamedListT<string>
        {
            public TagList(IEnumerable<string> items) : base(items)
            {
                Name = Jalvador.SharedLibrary.Properties.Localizable.Cmd_BindToGlobalVariable;
            }
        }
    }
}
