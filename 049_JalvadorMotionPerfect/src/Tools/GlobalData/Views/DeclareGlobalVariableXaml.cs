using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.XSD;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect.Tools.GlobalData.Views
{
    /// <summary>
    /// Interaction logic for DeclareGlobalVariable.xaml
    /// </summary>
    public partial class DeclareGlobalVariable : UserControl, INotifyPropertyChanged, IBindingTarget, IHasTypeDefinition, IDisposable, IChangeAPIAccessTool
    {
        #region Private attributes
        private bool _isTypeChanged;
        private bool _isVariablesRange;
        /// <summary>
        /// The range is static, so every panel shares one RangeFrom/RangeTo pair. Each panel
        /// subscribes to its changes only while loaded (see the constructor), which keeps unloaded
        /// panels from reacting to edits made in another panel.
        /// </summary>
        private static readonly EditableRangeBatchVariables _range = new EditableRangeBatchVariables();

        private int _oldSize = -1;
        private string _selectedType = string.Empty;
        private string _stringLength = "0";
        private string _arrayMultiDimensions = string.Empty;
        private string _comment = string.Empty;
        private string _name = string.Empty;
        private string _systemProfile = string.Empty;
        private string _systemEmbeddedProfile = string.Empty;

        private VariableBinding _binding;
        private bool _isReadOnly;
        private apiaccess_t _apiAccess;
        private bool _isRetain;
        private TypeDefinition _typeDefinition;

        private BindingPopup _bindingPopup;

        #endregion;

        #region Public properties

        public bool IsVariablesRange
        {
            get => _isVariablesRange;
            set
            {
                if (value != _isVariablesRange)
                {
                    _isVariablesRange = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public static EditableRangeBatchVariables Range
        {
            get
            {
                return _range;
            }
        }

        public UIElement NameBox => __name;

        /// <summary>
        /// Gets all the available types.
        /// </summary>
        /// <value>
        /// The available types.
        /// </value>
        public IEnumerable<string> AllTypes { get; private set; }

        public string VariableType
        {
            get { return _selectedType; }
            set
            {
                if (_selectedType != value)
                {
                    // This flag tells the StringLength setter to keep the _oldSize captured here.
                    // It stays set until a StringLength change is stored, or until the next
                    // VariableType assignment, which either clears it (same value) or sets it again.
                    _isTypeChanged = true;

                    var newSize = 0;
                    if (Manager != null && VariableType != null && StringLength != null)
                    {
                        // The old size must be read before _selectedType changes, because Size is
                        // computed from the current VariableType. Read afterwards, it would equal
                        // the new size, and the free-space check and the reallocation would see no
                        // growth.
                        _oldSize = Size;
                        newSize = Manager.CalculateSizeInBytes(value, this.StringLength, this.Dimensions) / 8; // Alwyas return the result in bits.
                    }

                    // Check if new size fits the current controller's.
                    var hasFreeBindingSpaceResult = HasFreeBindingSpace(newSize, this._oldSize, SharedLibrary.Properties.Localizable.StrCannotChangeDataType);

                    // When the controller has no room, _isTypeChanged is cleared and _selectedType
                    // stays as it was. This also makes a following StringLength change take a
                    // fresh old size.
                    if (!hasFreeBindingSpaceResult.Item1)
                    {
                        // Do not allow to change size, so the old value remains.
                        _isTypeChanged = false;
                        return;
                    }

                    _selectedType = value;

                    // Update the type definition.
                    this.TypeDefinition = this.Manager.GetTypeCompletionList().GetTypeDefinition(this.VariableType);

                    IBindingManager bindManager = Manager != null ? (HasBinding && Binding != null ? Manager.Project.GetBindingManager(Binding.VariableBindingType) : null) : null;

                    // STRING is left out of the reallocation here. Its size also depends on
                    // StringLength, and the StringLength setter reallocates STRING variables
                    // itself.
                    if (bindManager != null && !string.Equals(value, "STRING", StringComparison.OrdinalIgnoreCase))
                    {
                        bindManager.ReallocateBinding(this, this._oldSize, newSize);
                    }

                    NotifyPropertyChanged();
                }
                else
                {
                    _isTypeChanged = false;
                }
            }
        }

        internal string ValidateVaribaleType()
        {
            if (string.IsNullOrWhiteSpace(VariableType))
            {
                return StringTable.StrVariableTypeExpected;
            }
            else
            {
                return string.Empty;
            }
        }

        public string StringLength
        {
            get { return _stringLength; }
            set
            {
                if (_stringLength != value)
                {
                    // For any type other than STRING, newSize stays 0 and _oldSize is not
                    // refreshed, so the free-space check runs with a new size of 0.
                    var newSize = 0;
                    if (string.Equals(VariableType, "STRING", StringComparison.OrdinalIgnoreCase))
                    {
                        if (Manager != null && VariableType != null && StringLength != null)
                        {
                            // After a type change, _oldSize still holds the size from before that
                            // change, so the following length change is checked and reallocated
                            // against the original footprint rather than the intermediate one.
                            if (!_isTypeChanged)
                            {
                                _oldSize = Size;
                            }

                            newSize = Manager.CalculateSizeInBytes(VariableType, value.ToString(), this.Dimensions) / 8; // Alwyas return the result in bits.
                        }
                    }

                    // Check if new size fits the current controller's.
                    var hasFreeBindingSpaceResult = HasFreeBindingSpace(newSize, this._oldSize, SharedLibrary.Properties.Localizable.StrCannotChangeDataType);

                    if (!hasFreeBindingSpaceResult.Item1)
                    {
                        // Do not allow to change size, so the old value remains.
                        return;
                    }

                    _stringLength = value;
                    _isTypeChanged = false;


                    IBindingManager bindManager = Manager != null ? (HasBinding && Binding != null ? Manager.Project.GetBindingManager(Binding.VariableBindingType) : null) : null;

                    // Only STRING variables reallocate on a length change, because the length has
                    // no effect on the size of other types.
                    if (bindManager != null && string.Equals(VariableType, "STRING", StringComparison.OrdinalIgnoreCase))
                    {
                        bindManager.ReallocateBinding(this, this._oldSize, newSize);
                    }

                    NotifyPropertyChanged();
                }
            }
        }

        public bool CanChangeType
        {
            get
            {
                // Prevent changing type for controller that auto bind only unsigned int, like SmartSlice.
                if (Binding != null)
                {
                    var uintType = Manager.GetTypeCompletionList().GetTypeDefinition(Jalvador.SharedLibrary.Global.SystemDataTypes.UnsignedInteger.Name);
                    if (!Binding.SupportsType(uintType))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Gets VariableBinding.
        /// </summary>
        public VariableBinding Binding
        {
            get
            {
                // The binding is created lazily as an Auto binding for the current controller the
                // first time it is read. Reading Binding can therefore raise property-change
                // notifications from inside a getter, and ClearBinding(true) leaving it null only
                // lasts until the next read.
                if (this._binding == null)
                {
                    var profile = this.Controller;
                    VariableBindingFactory f = VariableBindingFactory.GetFactoryFor(BindingType.VR_AUTO, GlobalBindingsSupportedBy.GetGlobalBindingIsSupportedBy(profile, this));
                    this._binding = f.CreateBinding(f.ProfileName, Manager);
                    RaiseBindingChanged();
                }

                return this._binding;
            }
        }

        public bool IsArray => !string.IsNullOrEmpty(ArrayMultyDimension);

        public string ArrayMultyDimension
        {
            get
            {
                return this._arrayMultiDimensions;
            }

            set
            {
                if (value != ArrayMultyDimension)
                {
                    var newSize = 0;
                    // Unlike StringLength, this always refreshes _oldSize from the current
                    // dimensions before the new value is stored.
                    if (Manager != null && VariableType != null && StringLength != null)
                    {
                        _oldSize = Size;
                        newSize = Manager.CalculateSizeInBytes(VariableType, StringLength.ToString(), value) / 8; // Alwyas return the result in bits.
                    }

                    // Check if new size fits the current controller's.
                    var hasFreeBindingSpaceResult = HasFreeBindingSpace(newSize, this._oldSize, SharedLibrary.Properties.Localizable.StrCannotChangeArrayDimensions);

                    if (!hasFreeBindingSpaceResult.Item1)
                    {
                        // Do not allow to change size, so the old value remains.
                        return;
                    }

                    _arrayMultiDimensions = value;
                    

                    IBindingManager bindManager = Manager != null ? (HasBinding && Binding != null ? Manager.Project.GetBindingManager(Binding.VariableBindingType) : null) : null;
                    
                    if (bindManager != null)
                    {
                        bindManager.ReallocateBinding(this, this._oldSize, newSize);
                    }

                    // IsArray is derived from this value, so bindings on it are told to refresh as
                    // well.
                    NotifyPropertyChanged(nameof(IsArray));
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Support ITypeCapable
        /// </summary>
        public string Dimensions
        {
            get
            {
                return ArrayMultyDimension;
            }
            set
            {
                ArrayMultyDimension = value;
            }
        }

        public bool CanChangeDimensions
        {
            get
            {
                // Arrays are allowed only when the binding's factory supports them. With no
                // binding, dimensions cannot be changed.
                if (Binding != null && Binding.Factory.SupportsArrays)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        /// <value>
        /// The comment.
        /// </value>
        public string Comment
        {
            get
            {
                return this._comment;
            }

            set
            {
                if (this._comment != value)
                {
                    this._comment = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string DisplayName
        {
            get
            {
                return this._name;
            }

            set
            {
                if (this._name != value)
                {
                    this._name = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is read only.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is read only; otherwise, <c>false</c>.
        /// </value>
        public bool IsReadOnly
        {
            get { return this._isReadOnly; }
            set
            {
                if (value != this._isReadOnly)
                {
                    this._isReadOnly = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public GlobalDataManager Manager
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the profile.
        /// </summary>
        /// <value>
        /// The profile.
        /// </value>
        public string ProfileName
        {
            get { return this._systemProfile; }
            private set
            {
                if (string.Compare(value, this.ProfileName) != 0)
                {
                    this._systemProfile = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public string EmbeddedProfile
        {
            get { return this._systemEmbeddedProfile; }
            private set
            {
                if (string.Compare(value, this.EmbeddedProfile) != 0)
                {
                    this._systemEmbeddedProfile = value;
                }
            }
        }

        public string VariablePath
        {
            get
            {
                return this.DisplayName;
            }
        }

        public string GroupName
        {
            get
            {
                return "Global";
            }
        }

        public IController Controller
        {
            get { return this.Manager.Project.Controller; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can have binding.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can have binding; otherwise, <c>false</c>.
        /// </value>
        public bool CanHaveBinding
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has binding.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has binding; otherwise, <c>false</c>.
        /// </value>
        public bool HasBinding
        {
            // A binding that exists but has the None class counts as no binding.
            get { return this.Binding != null && this.Binding.VariableBindingClass != BindingClass.None; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is global.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is global; otherwise, <c>false</c>.
        /// </value>
        public bool IsGlobal
        {
            get { return true; }
        }

        /// <summary>
        /// Gets or sets the API access.
        /// </summary>
        /// <value>
        /// The API access.
        /// </value>
        public apiaccess_t APIAccess
        {
            get { return this._apiAccess; }
            set
            {
                if (this._apiAccess != value)
                {
                    this._apiAccess = value;

                    // Make sure the binding is AUTO and allocated by the system
                    if (!string.IsNullOrEmpty(GlobalData_ResourceDictionary.SetBindingToAuto(this, Manager?.Project).Item2))
                    {
                        this._apiAccess = apiaccess_t.None;
                    }

                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets retain.
        /// </summary>
        public bool IsRetain
        {
            get
            {
                return this._isRetain;
            }

            set
            {
                if (this._isRetain != value)
                {
                    this._isRetain = value;

                    // Make sure the binding is AUTO and allocated by the system
                    if (!string.IsNullOrEmpty(GlobalData_ResourceDictionary.SetBindingToAuto(this, Manager?.Project).Item2))
                    {
                        this._isRetain = false;
                    }

                    this.NotifyPropertyChanged();
                }
            }
        }

        public bool IsAutoBinding
        {
            get
            {
                // This reads the field rather than Binding, so it never triggers lazy creation and
                // reports false while no binding exists.
                return _binding?.IsAuto ?? false;
            }
        }

        public ISupportedBy BindingIsSupported => GlobalBindingsSupportedBy.GetGlobalBindingIsSupportedBy(this.Controller, this);

        public TypeDefinition TypeDefinition
        {
            get
            {
                return this._typeDefinition;
            }
            protected set
            {
                if(TypeDefinition != value)
                {
                    this._typeDefinition = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public int Size
        {
            get
            {
                return Manager.CalculateSizeInBytes(VariableType, this.StringLength, this.ArrayMultyDimension) / 8;   // Always return the result in bits.
            }
        }
        #endregion

        #region Constructors

        public DeclareGlobalVariable() 
        {
            this.InitializeComponent();
            this.Loaded += (object sender, RoutedEventArgs args) => 
            {
                // Subscribing on Loaded and unsubscribing on Unloaded keeps the static Range from
                // holding on to panels that are no longer shown.
                Range.PropertyChanged += OnRangePropertyChanged;
            };

            this.Unloaded += (object sender, RoutedEventArgs args) =>
            {
                Range.PropertyChanged -= OnRangePropertyChanged;
            };
        }

        public DeclareGlobalVariable(string name, IEnumerable<string> allTypes, string selectedType, string stringLength, GlobalDataManager globalDataManager) : this()
        {
            Initialize(name, allTypes, selectedType, stringLength, globalDataManager);
        }

        /// <summary>
        /// The name is written to the field with no notification. Type and length go through their
        /// setters, so they are size-checked against the controller. DataContext is set last, so
        /// XAML bindings first read the fully initialised state.
        /// </summary>
        public void Initialize(string name, IEnumerable<string> allTypes, string selectedType, string stringLength, GlobalDataManager globalDataManager)
        {
            this._name = name;
            this.AllTypes = allTypes;
            this.Manager = globalDataManager;
            // The type must be set before the length, because the StringLength setter computes a
            // size only when VariableType is already STRING.
            VariableType = selectedType;
            StringLength = stringLength;

            // Used to make binding
            this.DataContext = this;
        }

        #endregion;

        #region INotifyPropertyChanged members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Protected methods

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        private void OnRangePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Range edits are forwarded only in range mode, and only for the two bounds. They are
            // re-raised as a change of Range so this panel's bindings refresh.
            if (IsVariablesRange)
            {
                if (e.PropertyName == "RangeFrom" || e.PropertyName == "RangeTo")
                {
                    NotifyPropertyChanged(nameof(Range));
                }
            }
        }

        /// <summary>
        /// Creates the variables.
        /// </summary>
        /// <param name="insertAt">The insert at.</param>
        public List<variable_t> CreateVariables(int insertAt)
        {
            var newVariables = new List<variable_t>();
            // A reversed range, with From greater than To, yields an empty list and nothing is
            // created.
            if (IsVariablesRange && Range.RangeFrom > Range.RangeTo)
            {
                return newVariables;
            }

            // The do/while always produces at least one variable. Outside range mode, the loop
            // condition is false after the first pass.
            int rangeFrom = Range.RangeFrom;
            int currentBindingAddress = Binding.Index;
            // This is the raw CalculateSizeInBytes result, without the division by 8 used by Size.
            // It is computed once and shared by every variable in the range.
            var newSize = this.Manager.CalculateSizeInBytes(this.VariableType, this.StringLength, this.Dimensions);
            var binding = this.Binding;

            try
            {
                do
                {
                    var validName = this.DisplayName;

                    // The first variable uses the panel's own binding. Each later one gets a fresh
                    // binding of the same type. Manual bindings advance the address by Size each
                    // time: Index 100 with Size 4 gives 100, 104, 108. Auto bindings get -1 so the
                    // system assigns the address.
                    if (rangeFrom != Range.RangeFrom && this.CanHaveBinding && this.HasBinding)
                    {
                        var profile = this.Controller;
                        VariableBindingFactory f = VariableBindingFactory.GetFactoryFor(this.Binding.VariableBindingType, GlobalBindingsSupportedBy.GetGlobalBindingIsSupportedBy(profile, this));
                        binding = f.CreateBinding(f.ProfileName, Manager.Project.GlobalData);

                        if (!binding.IsAuto)
                        {
                            currentBindingAddress += this.Size;
                        }
                        else
                        {
                            currentBindingAddress = -1;
                        }
                        binding.Index = currentBindingAddress;
                    }

                    if(IsVariablesRange)
                    {
                        // The number is appended to the base name and then incremented. For
                        // example, "Axis" over 3..5 gives Axis3, Axis4 and Axis5.
                        validName += rangeFrom;
                        rangeFrom++;
                    }

                    var type = new variable_t()
                    {
                        name = validName,
                        type = this.VariableType,
                        dimensions = this.Dimensions,
                        offset = binding.Index,
                        size = newSize,
                        comment = this.Comment,
                        is_read_only = this.IsReadOnly,
                        binding = binding.ToGlobalData(),
                        api_access = this.APIAccess,
                        retain = this.IsRetain,
                        auto_genereted_binding = this.IsAutoBinding
                    };
                    // string_length is set only when the text parses as an unsigned number.
                    // Otherwise it keeps the default of variable_t.
                    var res = uint.TryParse(this.StringLength, out uint len);
                    if (res)
                    {
                        type.string_length = len;
                    }
                    
                    newVariables.Add(type);
                } while (IsVariablesRange && rangeFrom <= Range.RangeTo);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return newVariables;
        }

        private void OnDateTypeClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var typesCollection = new List<IDataTypeSelectableItem>();
                foreach (var item in this.AllTypes)
                {
                    var dataTypeSelectableItem = this.GetItemByName(item);
                    // The VR_BIT and TABLE_BIT bindings are offered no Motion or Custom types.
                    if (this.Binding.VariableBindingType == BindingType.VR_BIT || this.Binding.VariableBindingType == BindingType.TABLE_BIT)
                    {
                        if (dataTypeSelectableItem.Group != TypeGroup.Motion && dataTypeSelectableItem.Group != TypeGroup.Custom)
                        {
                            typesCollection.Add(dataTypeSelectableItem);
                        }
                    }
                    else
                    {
                        typesCollection.Add(dataTypeSelectableItem);
                    }
                }

                // Append string size if applicable:
                var currentType = VariableType;
                int stringSize;
                // A STRING with a positive length is passed to the popup as "STRING[n]", so the
                // selector can show the current length.
                if (SystemDataTypes.GetTypeByName(currentType) == SystemDataTypes.String && int.TryParse(this.StringLength, out stringSize) && stringSize > 0)
                {
                    currentType = string.Format("{0}[{1}]", currentType, this.StringLength);
                }
                
                var popup = new DataTypeSelectorPopup(currentType, typesCollection, this.OnApplyDataType);
                popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
                popup.PlacementTarget = this;
                popup.IsOpen = true;

                e.Handled = true;
            }
            finally
            {
                // The finally block always runs after the try, so the click ends unhandled and
                // keeps routing even after the popup opened.
                e.Handled = false;
            }
        }

        private void OnApplyDataType(string newType, object parameter)
        {
            if (!string.IsNullOrEmpty(newType))
            {
                // Check if size is encoded in type string:
                // Extract size prefix, e.g. "B[10]"
                var dataType = SystemDataTypes.GetTypeByName(newType);
                var newName = newType;
                var newSize = "0";
                if (dataType != null)
                {
                    newName = dataType.Name;

                    // The length is taken from a type expression such as "B[10]". If it does not
                    // parse as an integer, the length stays "0".
                    var sizeString = dataType.SizeFromTypeExpression(newType, true);

                    int parsedSize;
                    if (int.TryParse(sizeString, out parsedSize))
                    {
                        // size is in bytes
                        newSize = sizeString;
                    }
                }

                var newsize = Manager?.CalculateSizeInBytes(newType, newSize.ToString(), this.ArrayMultyDimension) / 8 ?? 0; // Alwyas return the result in bits.

                // Nothing is applied unless the name or the length actually differs, which avoids
                // a needless free-space check and reallocation.
                if (!string.Equals(newName, VariableType, StringComparison.OrdinalIgnoreCase) || newSize != StringLength)
                {
                    // Check if new size fits the current controller's.
                    var hasFreeBindingSpaceResult = HasFreeBindingSpace(newsize, Size, SharedLibrary.Properties.Localizable.StrCannotChangeDataType);

                    if (!hasFreeBindingSpaceResult.Item1)
                    {
                        // Do not allow to change size, so the old value remains.
                        return;
                    }

                    // The type is assigned before the length. Each setter then runs its own
                    // free-space check, in addition to the combined check above.
                    VariableType = newName;
                    StringLength = newSize;
                }
            }
        }

        private void RunBindingPopup(UIElement placementTarget)
        {
            if (this._bindingPopup == null)
            {
                _bindingPopup = new BindingPopup();
                // Clearing DataContext on close releases the popup's bindings to this panel
                // between uses. The handlers are attached only once, because the popup is reused.
                _bindingPopup.Closed += (s, a) => { _bindingPopup.DataContext = null; };
                _bindingPopup.BindingApplied += OnBindingApplied;
            }

            // Closing first means a popup that is already open is shown again at the new target,
            // with the new placement.
            _bindingPopup.IsOpen = false;
            _bindingPopup.PlacementTarget = placementTarget;
            _bindingPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            _bindingPopup.DataContext = this;
            _bindingPopup.IsOpen = true;
            // Removal is not offered here. A binding goes away only through the delete path, which
            // calls ClearBinding(true).
            _bindingPopup.IsRemoveBindingPermitted = false; // Dispose through Delete action
        }

        private void OnButtonBindingClick(object sender, RoutedEventArgs e)
        {
            // New Checkbox style with dropdown selection
            UIElement placementTarget = e.OriginalSource as UIElement;
            this.RunBindingPopup(placementTarget);
        }

        private IDataTypeSelectableItem GetItemByName(string name)
        {
            var systemType = SystemDataTypes.GetTypeByName(name);
            if (systemType != null)
            {
                return DataTypeSelectableItem.FromSystemDataType(systemType);
            }

            DataType dataType = Manager.Types.FirstOrDefault(item => string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase));
            if (dataType != null)
            {
                return DataTypeSelectableItem.FromDataType(dataType);
            }

            return DataTypeSelectableItem.FromName(name, TypeGroup.Basic);
        }

        private void OnBindingApplied(object sender, BindingPopup.BindingEventArgs e)
        {
            if (Binding != null)
            {
                if (this.TypeDefinition != null)
                {
                    // If the newly applied binding cannot hold the current type, the type falls
                    // back to BOOL through the checked setter.
                    if (!Binding.SupportsType(this.TypeDefinition))
                    {
                        this.VariableType = "BOOL";
                    }
                }

                // Clearing the dimensions goes through the ArrayMultyDimension setter, so the
                // binding is reallocated for the smaller size.
                if (!Binding.SupportsArrays && this.IsArray)
                {
                    // The binding doesn't support arrays so reset the dimensions
                    this.ArrayMultyDimension = string.Empty;
                }
            }
        }

        internal void DeallocateBinding()
        {
            // Nothing happens without a real binding type, a manager and a project. A missing
            // binding manager for the type is also skipped silently.
            if (this.Binding != null && this.Binding.VariableBindingType != BindingType.None && Manager != null && Manager.Project != null)
            {
                var iBindingManager = Manager.Project.GetBindingManager(this.Binding.VariableBindingType);

                // Deallocate binding if the type is different of predefined system variable
                if (iBindingManager != null)
                {
                    iBindingManager.DeallocateBinding(this);
                }
            }
        }

        internal void AllocateBinding()
        {
            if (this.Binding != null && this.Binding.VariableBindingType != BindingType.None && Manager != null && Manager.Project != null)
            {
                var iBindingManager = Manager.Project.GetBindingManager(this.Binding.VariableBindingType);

                // Allocate binding if the type is different of predefined system variable
                if (iBindingManager != null)
                {
                    iBindingManager.AllocateBinding(this);
                }
            }
        }

        private void OnUnifiedAPIAccessClick(object sender, RoutedEventArgs e)
        {
            var hyperlink = sender as Hyperlink;
            // The menu's DataContext comes from the hyperlink, while Tag holds this panel. The two
            // are not assumed to be the same object.
            var yourDataContext = hyperlink?.DataContext as DeclareGlobalVariable;
            if (yourDataContext != null)
            {
                var contextMenu = GlobalData_ResourceDictionary.Instance.ContextMenuUnifiedApiAccess;
                contextMenu.DataContext = yourDataContext;
                contextMenu.Tag = this;
                contextMenu.IsOpen = true;
            }
        }

        private void OnArrayMultyDimensionsClick(object sender, RoutedEventArgs e)
        {
            var popup = new ArrayDimensionsPopup(this.ArrayMultyDimension, this.OnApplyArrayMultiDimensions, null);
            popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
            popup.PlacementTarget = this;
            popup.IsOpen = true;
        }

        private void OnApplyArrayMultiDimensions(string value, object unused_parameter)
        {
            // The proposed dimensions are checked here, and the setter checks them once more when
            // it stores the value.
            var newsize = Manager?.CalculateSizeInBytes(VariableType, StringLength.ToString(), value) / 8 ?? 0; // Alwyas return the result in bits.

            // Check if new size fits the current controller's.
            var hasFreeBindingSpaceResult = HasFreeBindingSpace(newsize, Size, SharedLibrary.Properties.Localizable.StrCannotChangeArrayDimensions);

            if (!hasFreeBindingSpaceResult.Item1)
            {
                // Do not allow to change size, so the old value remains.
                return;
            }

            ArrayMultyDimension = value;
        }

        internal void DeferredSetFocusToRangeFromControl()
        {
            // Select only once so that the enter key needs to be pressed.
            Dispatcher.BeginInvoke((Action)(() => { SetFocusToRangeFromControl(); }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        internal void DeferredSetFocusToRangeToControl()
        {
            // Select only once so that the enter key needs to be pressed.
            Dispatcher.BeginInvoke((Action)(() => { SetFocusToRangeToControl(); }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        public void DeferredSetFocusToNameControl()
        {
            // Select only once so that the enter key needs to be pressed.
            Dispatcher.BeginInvoke((Action)(() => { SetFocusToNameControl(); }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        internal void DeferredSetFocusToBindingControl()
        {
            // Select only once so that the enter key needs to be pressed.
            Dispatcher.BeginInvoke((Action)(() => { SetFocusToBindingControl(); }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        public void ChangeAPIAccess(IVariableEditor editor, IBindingTarget var, apiaccess_t selectedValue)
        {
            try
            {
                // If the Auto-binding step throws, the error is shown as a no-free-entries tooltip
                // for the Vr binding type.
                this.APIAccess = selectedValue;
            }
            catch
            {
                //check if we had a problem with autobinding
                GlobalData_ResourceDictionary.Instance.ShowToolTipNoFreeEntries(this, Manager?.Project, BindingType.VR);
            }
        }

        private void SetFocusToRangeFromControl()
        {
            __tbRangeFrom.Focus();
        }

        private void SetFocusToRangeToControl()
        {
            __tbRangeTo.Focus();
        }

        private void SetFocusToNameControl()
        {
            // First time select for editing:
            __name.Focus();
            // The caret goes to the end and then the whole name is selected, so typing replaces
            // the name.
            __name.CaretIndex = DisplayName.Length;
            __name.Select(0, DisplayName.Length);

            // We also do keyboard focus even if it's already forced focus: sometimes typing doesn't work:
            __name.Focus();
            Keyboard.Focus(__name);
        }

        private void SetFocusToBindingControl()
        {
            // The binding control is found through the ContentControl's content. If that content
            // is not a UIElement, focus is not moved.
            var ctrl = __binding.Content as UIElement;
            if (ctrl != null)
            {
                ctrl.Focus();
            }
        }

        /// <summary>
        /// Applies the profile summary.
        /// </summary>
        /// <param name="binding">Variable binding definition.</param>
        /// <param name="profileName">Name of the profile.</param>
        /// <param name="profile">The profile definition.</param>
        /// <param name="sharedMemory">True if from shared memory or false otherwise.</param>
        public VariableBinding ApplyProfile(VariableBinding binding, string profileName, string profile, bool sharedMemory)
        {
            bool needUpdate = false;
            VariableBinding oldBinding = this._binding;

            // Check if this is a new VariableBinding object.
            // Note: profile and profileName should be handled after this because the method GetCloneOfBinding creates a new VariableBinding instance for the previous profile.
            if (binding == this._binding)
            {
                // Apply custom bindings to new local object and make the new object share the same attributes.
                // By make it local, we create a new binding which is tied to the entity being bound.
                oldBinding = this._binding.Clone(Manager);

                // Do not apply new bindings to older profiles, always create/clone a new binding if the new profile is switched.
                oldBinding.LoadFrom(this);

                // Keep attached old bindings to use for undo in the commands
                // Keep attached new bindings to use for redo in the commands as well
            }
            else
            {
                // Assign new obtained type from profile or from the local in case of autobinding eg. SmartSlice
                this._binding = binding;

                needUpdate = true;

                // Make new binding if the type is different of predefined system variable
                if (binding.VariableBindingType != BindingType.None)
                {
                    var iBindingManager = Manager.Project.GetBindingManager(binding.VariableBindingType);

                    if (iBindingManager != null)
                    {
                        iBindingManager.AllocateBinding(this);
                    }
                }
            }

            // For shared memory, the profile name and embedded profile are left untouched and
            // cause no update.
            if (!sharedMemory)
            {
                if (this.ProfileName != profileName)
                {
                    this.ProfileName = profileName;
                    needUpdate = true;
                }

                if (this.EmbeddedProfile != profile)
                {
                    this.EmbeddedProfile = profile;
                    needUpdate = true;
                }
            }

            if (needUpdate)
            {
                RaiseBindingChanged();

                // Make sure Binding remains AUTO and allocated by the system.
                if (!this._binding.IsAuto)
                {
                    this._isRetain = false;
                }

                // and as well Retain
                if (this._binding.VariableBindingType == BindingType.ComPort || this._binding.VariableBindingType == BindingType.VR_AUTO)
                {
                    // Automatically Set to retain leave it True
                    this._isRetain = true;
                }

                this.NotifyPropertyChanged(nameof(IsRetain));
                this.NotifyPropertyChanged(nameof(APIAccess));
            }

            return oldBinding;
        }


        public VariableBinding ClearBinding(bool dispose)
        {
            VariableBinding variableBindingOld = this._binding;
            if (variableBindingOld != null && variableBindingOld.VariableBindingType != BindingType.None)
            {
                var iBindingManager = this.Manager?.Project?.GetBindingManager(variableBindingOld.VariableBindingType);

                // Deallocate binding if the type is different of predefined system variable
                if (iBindingManager != null)
                {
                    iBindingManager.DeallocateBinding(this);
                }
            }

            // With dispose false, the old allocation is released and a new Auto binding is built
            // from the current profile, with this variable's values loaded into it. With dispose
            // true, the binding is left null.
            if (!dispose)
            {
                // Make new binding from actual profile
                VariableBindingFactory f = VariableBindingFactory.GetFactoryFor(BindingType.VR_AUTO, BindingIsSupported);
                _binding = f.CreateBinding(this.ProfileName, this.Manager);

                // Copy all properties to create a binding with original profile values
                VariableBinding variableBindingNew = _binding;
                variableBindingNew.LoadFrom(this);
            }
            else
            {
                // Dispose all bindings and remove the existence of the variable itself, like Delete
                _binding = null;
            }

            RaiseBindingChanged();

            // The previous binding is returned so that callers can restore it.
            return variableBindingOld;
        }

        private bool ClearSharedMemoryBinding()
        {
            return true;
        }

        /// <summary>
        /// Raises the binding changed property notification for dependents who may want to update.
        /// </summary>
        public void RaiseBindingChanged()
        {
            NotifyPropertyChanged(nameof(Binding));
            NotifyPropertyChanged(nameof(HasBinding));
            NotifyPropertyChanged(nameof(IsRetain));
            NotifyPropertyChanged(nameof(APIAccess));

            // Notify the data type selector popup that can update 
            // options when applied based on the his new context.
            this.NotifyPropertyChanged(nameof(this.CanChangeType));
            this.NotifyPropertyChanged(nameof(this.CanChangeDimensions));
        }

        public IEnumerable<Tuple<string, bool>> CheckBinding(VariableBinding binding, IController controller, IEnumerable<Jalvador.SharedLibrary.Global.Binding.BindingIndexes> excludeCollection)
        {
            // Returns null when no binding is given. Otherwise the issues found are also stored on
            // the binding itself.
            IEnumerable<Tuple<string, bool>> errors = null;

            var checker = new VariableBindingCheck(this, controller, this.Manager.Project, excludeCollection);
            if (binding != null)
            {
                errors = checker.Check(binding);
                binding.SetIssues(errors != null ? errors.Select(err => err.Item1) : null);
            }

            return errors;
        }

        public Tuple<bool, string> HasFreeBindingSpace(int newSize, int oldSize, string errorMessage, bool showMessage = true)
        {
            // With no binding, a None binding type, or no binding manager, there is always room
            // and the result is (true, empty).
            if (this.Binding != null && this.Binding.VariableBindingType != BindingType.None)
            {
                var iBindingManager = Manager.Project?.GetBindingManager(this.Binding.VariableBindingType);

                if (iBindingManager != null)
                {
                    // Only this variable's own indexes are passed in the exclude collection, so
                    // its current space is not counted against itself.
                    if (!iBindingManager.HasFreeBindingSpace(this.Binding, newSize, oldSize, Manager.AutoBindingMode, SharedLibrary.Global.Binding.BindingManager.CreateBindingIndexesCollection(new List<IBindingTarget>() { this }), out string errormsg))
                    {
                        if (showMessage)
                        {
                            // Auto bindings get the shared out-of-memory message. Manual bindings
                            // get the caller's message together with the manager's detail.
                            if (Binding.IsAuto)
                            {
                                GlobalData_ResourceDictionary.ShowOutOfFreeMemoryMessage(iBindingManager, Manager?.Project);
                            }
                            else
                            {
                                SharedLibrary.MPMessageBox.Show(SharedLibrary.MPMessageBox.Outlook.Error, Manager.Project.MainWindow.Window, errorMessage, errormsg);
                            }
                        }

                        return new Tuple<bool, string>(false, errormsg);
                    }
                }
            }

            return new Tuple<bool, string>(true, string.Empty);
        }

        public void Dispose()
        {
            this.ClearBinding(true);
        }
    }
}
