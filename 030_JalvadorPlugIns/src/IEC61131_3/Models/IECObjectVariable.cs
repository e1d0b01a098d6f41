using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.Global.Binding;
using Jalvador.SharedLibrary.XSD;
using Jalvador.BaseLib;
using System.ComponentModel;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Class defining the model for variable in IEC project provider
    /// Based on <see cref="IECObject"/> and implements the <see cref="IDragDropSource"/> interface
    /// </summary>
    public class IECObjectVariable
        : IECObject,
        IDragDropSource,
        IK5RuntimeObject,
        IProcessVariable,
        IRuntimeObject,
        IUpdatableRuntimeValue,
        IRefCountedObject,
        IDisposable,
        IBindingTarget,
        IHasTypeDefinition,
        INotifyPropertyChanged,
        IInitialValueHolder
    {
        #region Variables

        private string _cachedName = String.Empty;  // Cached object name so that there's no need to call a lengthy query every time it is accessed

        private bool _isSystem;     // A flag that indicates if the variable is a system variable.
        private int _oldSize = -1;  // The size before the variable was changed.
        private bool _isSysInput;   // If the variable is a system variable - indicates if it is an input
        private bool _isSysOutput;  // If the variable is a system variable - indicates if it is an output
        private string _sysName;    // If the variable is a system variable - holds the variable name
        private string _sysType;    // If the variable is a system variable - holds the variable type

        private int _sysStringLength;   // If the variable is a system variable and is of type STRING - holds its size
        private string _systemEmbeddedProfile = string.Empty;   // If the variable is a system variable this holds its embedded profile.
        private int? _cachedStringLength;            // The number of bytes the string occupies (0 if not string)
        private string _cachedArrayMultiDimensions;  // Cached string containing numbers for multi dimensions array
        private string _runtimeValue = string.Empty;       // The last value received from the debug manager

        private IECObjectGroup _group;  // The containing group:
                                        // - Task group
                                        // - Retain group
                                        // - Global

        private bool _isTypeChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the variable type - such as BOOL, INT, REAL, MyType...
        /// </summary>
        public TypeDefinition TypeDefinition 
        {
            get { return _typeDefinition; }
            set
            {
                if (_typeDefinition != value)
                {
                    _typeDefinition = value; NotifyPropertyChanged("TypeDefinition"); InitialValue = null;
                }
            }
        }
        private TypeDefinition _typeDefinition;

        /// <summary>
        /// Returns an instance of the <see cref="GlobalDataManager"/> class
        /// </summary>
        public GlobalDataManager Manager
        {
            get
            {
                return Container.Project.GlobalData;
            }
        }

        /// <summary>
        /// Returns the object bindings of the attached container. If no bindings object is attached null is returned.
        /// </summary>
        public IObjectBindings GlobalBindings
        {
            get
            {
                return Container.GlobalBindings;
            }
        }

        /// <summary>
        /// Returns the attached binding object's <see cref="ISupportedBy"/> interface, 
        /// </summary>
        public ISupportedBy BindingIsSupported 
        {
            get { return IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(Controller, this); }
        }

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Constructor: Creates an instance from database variable
        /// </summary>
        /// <param name="project">The project to create this object in</param>
        /// <param name="itemID">The database item ID</param>
        /// <param name="group">The group that contains this variable</param>
        public IECObjectVariable(IECContainer project, uint itemID, IECObjectGroup group)
            : base(project, itemID, null, VirtualFolderItemType.Item)
        {
            // Property 4 being non empty marks a variable that is stored in the database and also
            // treated as a system variable; its name, type, direction flags and length are read
            // once here and not reread later.
            _isSystem = !string.IsNullOrEmpty(Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetProperty(Container.DbClient, Container.ProjectID, ItemID, 4u));
            if (_isSystem)
            {
                uint dwFlags = 0, dwTypeId = 0, dwStringLen = 0, dwVarGrpId = 0;
                using (Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.LockStringValueBuffer())
                {
                    _sysName = PtrToString.PtrToStringUnicode(Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetVarDesc(Container.DbClient, Container.ProjectID,
                        Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetVarGroup(Container.DbClient, Container.ProjectID, itemID),
                        ItemID, ref dwTypeId, ref dwVarGrpId, ref dwStringLen, ref dwFlags));
                    // Bit 8 is the input flag and bit 16 the output flag, the same bits IsInput
                    // and IsOutput test for database variables.
                    _isSysInput = (dwFlags & 8u) != 0;
                    _isSysOutput = (dwFlags & 16u) != 0;
                    // GetTypeDesc overwrites dwFlags, so the direction flags must be read from it
                    // before this call.
                    _sysType = PtrToString.PtrToStringUnicode(Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetTypeDesc(Container.DbClient, Container.ProjectID, dwTypeId, out dwFlags));
                    _sysStringLength = (int)dwStringLen;
                }
            }
            Group = group;
            // The name is cached here so that later reads avoid the database query.
            _cachedName = DisplayName;
            _typeDefinition = project.GetTypeCompletionList().GetTypeDefinition(VariableType);
            // Registration must come after Group is set, because RegisterAsNamedObject decides by
            // the group's kind.
            RegisterAsNamedObject();
        }

        /// <summary>
        /// Constructor: Creates a system variable
        /// </summary>
        /// <param name="project">The project to create this object in</param>
        /// <param name="name">The variable name</param>
        /// <param name="type">The variable type</param>
        /// <param name="dwStringLen">The string length of the variable</param>
        /// <param name="isInput">Indicates if this variable is an input. A variable can be both <see cref="IsInput"/> and <see cref="IsOutput"/> or just one.</param>
        /// <param name="isOutput">Indicates if this variable is an output. A variable can be both <see cref="IsInput"/> and <see cref="IsOutput"/> or just one.</param>
        /// <param name="group">The group this variable is in.</param>
        public IECObjectVariable(IECContainer project, string name, string type, int dwStringLen, bool isInput, bool isOutput, IECObjectGroup group)
            : base(project, UInt32.MaxValue, null, VirtualFolderItemType.Item)
        {
            // This constructor uses UInt32.MaxValue as the item ID, and every database access is
            // guarded by IsSystem.
            Group = group;
            _isSystem = true;
            _sysName = name;
            _sysType = type;
            _sysStringLength = dwStringLen;
            _isSysInput = isInput;
            _isSysOutput = isOutput;
            _cachedName = name;
            RegisterAsNamedObject();
        }

        private void RegisterAsNamedObject()
        {
            // Only names in task, retain or POU groups that are not external are registered with
            // the container, which keeps names unique; UnregisterAsNamedObject must use the same
            // condition so the two stay paired.
            if (Group != null && (Group.IsTask || Group.IsRetain || Group.IsPOUGroup) && !Group.IsExternal)
                Container.RegisterName(DisplayName, this);
        }

        private void UnregisterAsNamedObject()
        {
            if (Group != null && (Group.IsTask || Group.IsRetain || Group.IsPOUGroup) && !Group.IsExternal)
                Container.UnregisterName(DisplayName);
        }

        /// <summary>
        /// Implements the <see cref="IDragDropSource"/> interface to return the current object.
        /// </summary>
        public IECObjectVariable Instance
        {
            get
            {
                return this;
            }
        }
        #endregion

        #region Verification

        public override IEnumerable<CompatibilityIssue> CompatibilityCheck(IController controller)
        {
            // A variable with no name yields an empty issue list, but the method returns null when
            // no issues are found, so callers must handle both.
            if (String.IsNullOrEmpty(DisplayName))
                return Enumerable.Empty<CompatibilityIssue>();

            List<CompatibilityIssue> issues = null;

            // Binding checks run only for task containers whose settings enable them.
            if (Container is ContainerTask && (Container as ContainerTask).Settings.CheckBindings)
            {
                var varList = BindingManager.CreateBindingIndexesCollection(new List<IBindingTarget>() { this });
                var bindingIssues = CheckBindingCI(Binding, controller, varList);
                if (bindingIssues != null)
                {
                    issues = issues ?? new List<CompatibilityIssue>();
                    issues.AddRange(bindingIssues);
                }
            }

            // Complex types that are members of a structure or union are not checked for
            // controller support.
            if (controller != null && IsComplexType && !Group.IsStructureOrUnion && !Container.IsSupportedType(VariableType))
            {
                issues = issues ?? new List<CompatibilityIssue>();
                issues.Add(new CI_NotSupportedFunctionBlock(this));
            }
            if (!IsSystem && VariableType == "STRING")
            {
                uint flags = 0, iTypeID = 0, iSize = 0, groupID = 0;
                using (Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.LockStringValueBuffer())
                {
                    Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetVarDesc(Container.DbClient, Container.ProjectID, Group.ItemID, ItemID, ref groupID, ref iTypeID, ref iSize, ref flags);
                }
                // A non system STRING with length below 1 is reported as an issue.
                if (iSize < 1)
                {
                    issues = issues ?? new List<CompatibilityIssue>();
                    issues.Add(new CI_ZeroLengthString(this));
                }
            }
            return issues;
        }

        #endregion

        #region IECObject Override Properties

        /// <summary>
        /// Indicates if this is a system variable.
        /// </summary>
        public bool IsSystem
        {
            get { return _isSystem; }
        }

        /// <summary>
        /// Gets the parent <see cref="IECObjectGroup"/> - this is the group in which the variable is located.
        /// </summary>
        public IECObjectGroup Group
        {
            get { return _group; }
            private set { _group = value; }
        }

        /// <summary>
        /// Returns/Sets whether the variable is locked.
        /// </summary>
        public override bool IsLocked
        {
            get
            {
                // System variables are never locked; locking is done in the database for the group
                // and item.
                return IsSystem ? false : NativeAPI.DBSrv.IsObjectLocked(ItemID) != 0;
            }
            set
            {
                if (!IsSystem)
                {
                    if (value)
                        NativeAPI.DBSrv.LockVar(Container.DbClient, Container.ProjectID, Group.ItemID, ItemID);
                    else
                        NativeAPI.DBSrv.UnlockVar(Container.DbClient, Container.ProjectID, Group.ItemID, ItemID);
                    NotifyPropertyChanged("IsLocked");
                }
            }
        }

        #endregion

        #region IECObjectVariable Properties

        /// <summary>
        /// Returns/Sets the embedded profile for the variable
        /// </summary>
        public string EmbeddedProfile
        {
            get
            {
                if (IsSystem)
                    return _systemEmbeddedProfile;

                using (Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.LockStringValueBuffer())
                {
                    IntPtr value = Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetPropertyPtr(Container.DbClient, Container.ProjectID, ItemID, 1u);
                    if (value == IntPtr.Zero)
                        return string.Empty;

                    string retVal = Marshal.PtrToStringUni(value);
                    if (string.IsNullOrEmpty(retVal))
                        return string.Empty;
                    return TrimEmbeddedProfile(retVal);
                }
            }
            private set
            {
                // The value is compared with the current profile first, so setting the same
                // profile writes nothing and does not mark the container dirty.
                if (string.Compare(value, EmbeddedProfile) != 0)
                {
                    if (!IsSystem)
                    {
                        if (!string.IsNullOrEmpty(value))
                        {
                            // The native memory is freed right after SetPropertyPtr, so the
                            // database must copy the value during that call.
                            IntPtr profilePtr = Marshal.StringToHGlobalUni(FormatEmbeddedProfile(value));
                            NativeAPI.DBSrv.SetPropertyPtr(Container.DbClient, Container.ProjectID, ItemID, 1u, profilePtr);
                            Marshal.FreeHGlobal(profilePtr);
                        }
                        else
                            NativeAPI.DBSrv.SetPropertyPtr(Container.DbClient, Container.ProjectID, ItemID, 1u, IntPtr.Zero);
                        Container.SetDirty("IECVariable.EmbeddedProfile");
                    }
                    else
                        _systemEmbeddedProfile = value;
                }
            }
        }

        /// <summary>
        /// Removes clutter from embedded profile and returns it in a readable format.
        /// </summary>
        /// <param name="profile">Binding profile</param>
        /// <returns>Formatted profile</returns>
        public static string TrimEmbeddedProfile(string profile)
        {
            // TrimEmbeddedProfile and FormatEmbeddedProfile are roughly inverse: "(a\tb)" reads
            // back as "a b", and "a b" is written as "(a\tb)". Only one pass replaces doubled
            // spaces and commas, so longer runs keep some repeats.
            profile = profile.Trim(new char[] { '(', ')' });
            profile = profile.Replace('\t', ' ');
            profile = profile.Replace("  ", " ");
            profile = profile.Replace(",,", ",");
            return profile;
        }

        /// <summary>
        /// Prepares the embedded profile for use by Control Builder.
        /// </summary>
        /// <param name="profile">Binding profile</param>
        /// <returns>Formatted profile</returns>
        public static string FormatEmbeddedProfile(string profile)
        {
            // Line breaks and spaces both become tabs, and the result is always wrapped in one
            // pair of parentheses.
            string str = profile.Replace("\r\n", "\t");
            str = str.Replace(' ', '\t');
            str = str.Trim(new char[] { '(', ')' });
            str = string.Format("({0})", str);
            return str;
        }

        /// <summary>
        /// Gets the profile ID.
        /// </summary>
        public uint ProfileID
        {
            get
            {
                if (IsSystem)
                    return 0;

                // An empty profile name gives ID 0, the same as for system variables.
                string profileName = ProfileName;
                if (profileName.Length == 0)
                {
                    return 0;
                }
                else
                    return Jalvador.PlugIns.IEC61131_3.NativeAPI.DBReg.FindProfile(profileName);
            }
        }

        /// <summary>
        /// Returns a string describing the variable attributes - such as IN, OUT, INOUT.
        /// </summary>
        public string Attributes
        {
            get
            {
                // OUT has priority over IN; INOUT is only reported for inputs, and read only only
                // when neither direction is set.
                if (IsOutput)
                {
                    return Properties.Localizable.StrOUT;
                }
                else if (IsInput)
                {
                    if (IsINOUT)
                        return Properties.Localizable.StrINOUT;
                    else
                        return Properties.Localizable.StrIN;
                }
                else if (IsReadOnly)
                    return Properties.Localizable.StrReadOnly;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns the index in the variable group
        /// </summary>
        public int IndexInGroup
        {
            get { return Group.GetIndexOf(ItemID); }
        }

        /// <summary>
        /// Returns/sets whether the variable is a read only variable.
        /// Read only variables can not be used as input/output/inout. On the debug screen, read only attributes are highlighted.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                if (IsSystem)
                    return false;

                // Bit 1 of the variable flags is the read only flag.
                if (!IsOutput && !IsOutput)
                {
                    UInt32 dwFlags = 0, dwTypeID = 0, dwStringLen = 0, dwGroupID = 0;
                    using (Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.LockStringValueBuffer())
                    {
                        Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetVarDesc(Container.DbClient, Container.ProjectID, Group.ItemID, ItemID, ref dwGroupID, ref dwTypeID, ref dwStringLen, ref dwFlags);
                    }
                    return ((dwFlags & 1u) != 0);
                }
                return false;
            }
            set
            {
                if (IsSystem)
                    return;

                // Read only can only be set on a variable without a direction; otherwise the call
                // is ignored.
                if (!IsOutput && !IsInput)
                {
                    UInt32 dwFlags = 0, dwTypeID = 0, dwStringLen = 0, dwGroupID = 0;
                    using (Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.LockStringValueBuffer())
                    {
                        Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetVarDesc(Container.DbClient, Container.ProjectID, Group.ItemID, ItemID, ref dwGroupID, ref dwTypeID, ref dwStringLen, ref dwFlags);
                    }
                    if (value)
                        dwFlags |= 1u;
                    else
                        dwFlags &= ~1u;
                    // Notifications and the global manager update happen only when SetVarDesc
                    // returns 0, so a failed write leaves listeners unchanged.
                    if (Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.SetVarDesc(Container.DbClient, Container.ProjectID, Group.ItemID, ItemID, dwGroupID, dwTypeID, dwStringLen, dwFlags) == 0)
                    {
                        NotifyPropertyChanged("IsReadOnly");
                        NotifyPropertyChanged("Attributes");
                        GlobalVariablesManager.ManagerForProject(Container.Project).OnVariablePropertyChanged(this, DisplayName);
                    }
                }
            }
        }

        /// <summary>
        /// Returns/sets whether the variable is an input variable
        /// </summary>
        public bool IsInput
        {
            get
            {
                if (!IsSystem)
                {
                    UInt32 dwFlags = 0, dwTypeID = 0, dwStringLen = 0, dwGroupID = 0;
                    using (Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.LockStringValueBuffer())
                    {
                        Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetVarDesc(Container.DbClient, Container.ProjectID, Group.ItemID, ItemID, ref dwGroupID, ref dwTypeID, ref dwStringLen, ref dwFlags);
                    }
                    return ((dwFlags & 8u) != 0);
                }
                else
                    return _isSysInput;
            }
        }

        /// <summary>
        /// Returns/sets whether the variable is an input/output variable
        /// </summary>
        public bool IsINOUT
        {
            get
            {
                if (IsSystem)
                    return false;

                // INOUT is flag bit 64 and is only read or written while the input flag is set.
                if (IsInput)
                {
                    UInt32 dwFlags = 0, dwTypeID = 0, dwStringLen = 0, dwGroupID = 0;

                    using (Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.LockStringValueBuffer())
                    {
                        Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetVarDesc(Container.DbClient, Container.ProjectID, Group.ItemID, ItemID, ref dwGroupID, ref dwTypeID, ref dwStringLen, ref dwFlags);
                    }
                    return ((dwFlags & 64u) != 0);
                }
                return false;
            }
            set
            {
                if (IsSystem)
                    return;

                if (IsInput)
                {
                    UInt32 dwFlags = 0, dwTypeID = 0, dwStringLen = 0, dwGroupID = 0;
                    using (Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.LockStringValueBuffer())
                    {
                        Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetVarDesc(Container.DbClient, Container.ProjectID, Group.ItemID, ItemID, ref dwGroupID, ref dwTypeID, ref dwStringLen, ref dwFlags);
                    }
                    if (value)
                        dwFlags |= 64u;
                    else
                        dwFlags &= ~64u;
                    if (Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.SetVarDesc(Container.DbClient, Container.ProjectID, Group.ItemID, ItemID, dwGroupID, dwTypeID, dwStringLen, dwFlags) == 0)
                    {
                        NotifyPropertyChanged("IsINOUT");
                        NotifyPropertyChanged("Attributes");
                        // CanHaveBinding depends on IsINOUT, so it is refreshed too.
                        NotifyPropertyChanged("CanHaveBinding");
                    }
                }
            }
        }

        /// <summary>
        /// Returns/sets whether the variable is an Output variable
        /// </summary>
        public bool IsOutput
        {
            get
            {
                if (IsSystem)
                    return _isSysOutput;

                UInt32 dwFlags = 0, dwTypeID = 0, dwStringLen = 0, dwGroupID = 0;
                using (Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.LockStringValueBuffer())
                {
                    Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetVarDesc(Container.DbClient, Container.ProjectID, Group.ItemID, ItemID, ref dwGroupID, ref dwTypeID, ref dwStringLen, ref dwFlags);
                }
                return ((dwFlags & 16u) != 0);
            }
        }

        /// <summary>
        /// Returns/sets whether the variable is an array
        /// </summary>
        public bool IsArray
        {
            get
            {
                if (_isSystem)
                    return false;

                UInt32 iTypeID = 0, iSize = 0, dwStringLen = 0, dwFlags = 0;

                using (Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.LockStringValueBuffer())
                {
                    Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetVarDesc(Container.DbClient, Container.ProjectID, Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetVarGroup(Container.DbClient, Container.ProjectID, ItemID), ItemID, ref iTypeID, ref iSize, ref dwStringLen, ref dwFlags);
                }
                // A stored size of zero means a scalar; any other value means an array.
                return iSize != 0;
            }
            set
            {
                if (_isSystem)
                    return;

                // The write only happens when the array state changes, so repeating true keeps the
                // existing dimensions.
                if (value != IsArray)
                {
                    UInt32 dwStringLen = 0;
                    uint iSize = 0;
                    uint iTypeID = 0;
                    uint dwFlags = 0;

                    using (Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.LockStringValueBuffer())
                    {
                        Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetVarDesc(Container.DbClient, Container.ProjectID, Group.ItemID, ItemID, ref iTypeID, ref iSize, ref dwStringLen, ref dwFlags);
                    }
                    // Switching to an array starts with two elements; switching back sets the size
                    // to zero, which is what IsArray tests.
                    if (value)
                        iSize = 2;
                    else
                        iSize = 0;

                    if (Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.SetVarDesc(Container.DbClient, Container.ProjectID, Group.ItemID, ItemID, iTypeID, iSize, dwStringLen, dwFlags) == 0)           // attempt to allocate/deallocate requested array size
                    {
                        _cachedArrayMultiDimensions = null;
                        NotifyPropertyChanged("IsArray");
                        NotifyPropertyChanged("CanHaveInitialValue");
                        NotifyPropertyChanged("ArrayMultyDimension");
                        NotifyPropertyChanged("IsInitialValueEditable");

                        UpdateSubElements(false);
                        // CanHaveInitialValue only depends on IsSystem, which is already excluded
                        // here, so this reset does not run in practice for this class.
                        if (!CanHaveInitialValue)
                            InitialValue = String.Empty;
                    }
                }
            }
        }

        public bool CanBeArray
        {
            get
            {
                // Without a binding any non system variable can become an array; otherwise the
                // binding decides.
                return !IsSystem && (Binding == null ? true : Binding.SupportsArrays);
            }
        }

        public IECObjectVariable RootVariable
        {
            get
            {
                return this;
            }
        }
              
        /// <summary>
        /// True if the variable can have an initial value. Stand alone instances of FB and STRUCTS have it.
        /// </summary>
        public bool CanHaveInitialValue
        {
            get
            {
                return !IsSystem;
            }
        }

        public bool IsInitialValueEditable
        {
            get
            {
                return !(IsComplexType || IsArray);
            }
        }

        /// <summary>
        /// Returns/sets the initial value for the variable
        /// </summary>
        public string InitialValue
        {
            get
            {
                uint bufferSize = 0;
                using (Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.LockStringValueBuffer())
                {
                    return PtrToString.PtrToStringUnicode(Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetVarInitValue(Container.DbClient, Container.ProjectID, Group.ItemID, ItemID, ref bufferSize));
                }
            }
            set
            {
                // The value is compared with the raw stored text before preprocessing, so the same
                // single value given again for an array is still expanded and written.
                if (value != InitialValue && !IsSystem)
                {
                    string initialValue = PreprocessInitialValue(value);
                    if (Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.SetVarInitValue(Container.DbClient, Container.ProjectID, Group.ItemID, ItemID, initialValue) == 0)
                    {
                        NotifyPropertyChanged("InitialValue");
                        GlobalVariablesManager.ManagerForProject(Container.Project).OnVariablePropertyChanged(this, DisplayName);
                    }
                }
            }
        }

        /// <summary>
        /// Multiplies the comma separated dimensions; parts that fail to parse are ignored, so an
        /// empty string gives 1. Zero or negative parts are multiplied in as they are.
        /// </summary>
        private int CalculateArraySize(string dimensions)
        {
            var dims = dimensions.Split(new char[] { ',' });
            int result = 1;
            int dim;
            foreach (var item in dims)
            {
                dim = 1;
                if (int.TryParse(item, out dim))
                {
                    result *= dim;
                }
            }
            return result;
        }

        private string PreprocessInitialValue(string initialValue)
        {
            // A single value given for an array is repeated for every element, e.g. "5" for
            // dimensions "2,3" becomes "[5, 5, 5, 5, 5, 5]". Values already containing '[' are
            // passed through unchanged.
            if (!String.IsNullOrEmpty(initialValue) && IsArray && !initialValue.Contains("["))
            {
                string newValue = "[";
                // CalculateArraySize is evaluated on every pass of the loop, so
                // ArrayMultyDimension is read once per element.
                for (int i = 0; i < CalculateArraySize(ArrayMultyDimension); i++)
                {
                    if (newValue == "[")
                        newValue += initialValue;
                    else
                        newValue = newValue + ", " + initialValue;
                }
                newValue += "]";
                return newValue;
            }
            else
                return initialValue;
        }

        /// <summary>
        /// Gets the dimension value in parsed format from cached value.
        /// </summary>
        /// <param name="arrayDims"></param>
        /// <returns></returns>
        static public IEnumerable<int> GetArrayDimensions(string arrayDims)
        {            
            var dims = arrayDims.Split(new char[] {','});    
            List<int> result = new List<int>();            
            foreach (var item in dims)
            {
                int dim = 0;
                if (int.TryParse(item.Trim(), out dim))
                {
                    result.Add(dim);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns/sets the array multi dimension value 
        /// </summary>
        public string ArrayMultyDimension
        {
            get
            {
                if (_isSystem)
                    return string.Empty;

                // The cache is cleared by the ArrayMultyDimension and IsArray setters, so
                // dimension changes made elsewhere are not seen until then.
                if (_cachedArrayMultiDimensions != null)
                    return _cachedArrayMultiDimensions;

                uint iTypeID = 0, iSize = 0, dwStringLen = 0, dwFlags = 0;

                using (Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.LockStringValueBuffer())
                {
                    Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetVarDesc(Container.DbClient, Container.ProjectID, Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetVarGroup(Container.DbClient, Container.ProjectID, ItemID), ItemID, ref iTypeID, ref iSize, ref dwStringLen, ref dwFlags);

                    if (iSize == 0)
                    {
                        return _cachedArrayMultiDimensions = string.Empty;
                    }

                    string dims = Marshal.PtrToStringUni(Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetPropertyPtr(Container.DbClient, Container.ProjectID, ItemID, 3u));
                    // With no stored dimension text, the element count itself is returned as a one
                    // dimensional size, e.g. "10".
                    if (string.IsNullOrEmpty(dims))
                        return _cachedArrayMultiDimensions = iSize.ToString();
                    
                    return _cachedArrayMultiDimensions = dims;
                }
            }
            set
            {
                if (value == ArrayMultyDimension)
                    return;

                // not to do for system variables
                if (IsSystem)
                    return;

                uint iTypeID = 0, iSize = 0, dwFlags = 0, dwStringLen = 0;

                string newValue = string.Empty;

                _cachedArrayMultiDimensions = null;
                using (Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.LockStringValueBuffer())
                {
                    Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetVarDesc(Container.DbClient, Container.ProjectID, Group.ItemID, ItemID, ref iTypeID, ref iSize, ref dwStringLen, ref dwFlags);
                }
                uint oldSize = iSize;
                if (string.IsNullOrEmpty(value))
                {
                    iSize = 0;
                }
                else
                {
                    // A plain number is taken as the total element count and the dimension text
                    // stays empty; otherwise the comma list is multiplied out, e.g. "2,3,4" gives
                    // 24 and is also stored as text. Parts that do not parse or are zero count as
                    // 1, so "2,x,0" gives 2.
                    if (!uint.TryParse(value, out iSize))
                    {
                        string[] dimensions = value.Split(new char[] { ',' });

                        iSize = 1;

                        foreach (string dimension in dimensions)
                        {
                            // Get count of each dimension
                            UInt32 dim = 1;

                            if (uint.TryParse(dimension, out dim))
                            {
                                if (dim > 0)
                                    iSize *= dim;   // change array size to: DimSize1 * DimSize2 * DimSizeN
                            }
                        }
                        newValue = value;                        
                    }
                }

                // Nothing is written when the element count is unchanged, so reshaping "2,3" to
                // "3,2" leaves the stored dimension text as it was.
                if (oldSize != iSize)
                {
                    int newVariableSpan = 0;
                    if (Manager != null)
                    {
                        // _oldSize must be taken before the descriptor is written, because Size
                        // reads the current database state; the binding manager needs the old and
                        // new spans to move the allocation.
                        _oldSize = Size;
                        var ret = Manager.CalculateSizeInBytes(VariableType, StringLength.ToString(), value);
                        // CalculateSizeInBytes is divided by 8 here and in Size, so its result is
                        // treated as bits; 64 becomes 8 bytes.
                        newVariableSpan = ret / 8;
                    }

                    var hasFreeBindingSpace = HasFreeBindingSpace(newVariableSpan, _oldSize, Jalvador.SharedLibrary.Properties.Localizable.StrCannotChangeArrayDimensions);

                    // When the binding cannot hold the new span the change is dropped silently
                    // apart from the message box, and the database keeps the old size.
                    if (!hasFreeBindingSpace.Item1)
                    {
                        return;
                    }
                    // The cache is cleared again just before writing so the notifications below
                    // make the getter read the new value from the database.
                    this._cachedArrayMultiDimensions = null;
                    // set new array size:
                    Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.SetVarDesc(Container.DbClient, Container.ProjectID, Group.ItemID, ItemID, iTypeID, iSize, dwStringLen, dwFlags);

                    // Global variables get no binding reallocation here, matching
                    // HasFreeBindingSpace, which always accepts globals.
                    if ((Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.SetProperty(Container.DbClient, Container.ProjectID, ItemID, 3u, newValue) == 0) && !IsGlobal)
                    {
                        var manager = (Manager != null && HasBinding && Binding != null) ? Manager.Project.GetBindingManager(Binding.VariableBindingType) : null;
                        if (manager != null)
                        {
                            manager.ReallocateBinding(this, _oldSize, newVariableSpan);
                        }
                    }

                    NotifyPropertyChanged("CanHaveInitialValue");
                    NotifyPropertyChanged("IsInitialValueEditable");
                    NotifyPropertyChanged("ArrayMultyDimension");

                    // Sub elements are rebuilt after the size change so the tree shows the new
                    // element count.
                    UpdateSubElements(true);
                    if (!CanHaveInitialValue)
                        InitialValue = String.Empty;
                    GlobalVariablesManager.ManagerForProject(Container.Project).OnVariablePropertyChanged(this, DisplayName);
                    NotifyPropertyChanged("Dimensions");
                }
            }
        }

        public bool CanChangeDimensions
        {
            get
            {
                return Binding != null && Binding.Factory.SupportsArrays;
            }
        }
        #endregion  // IECObjectVariable Properties

        #region IECObject Overridable Methods

        /// <summary>
        /// Updates the variable name in the project and notifies for
        /// the new value of <see cref="DisplayName"/>.
        /// </summary>
        /// <param name="oldName">The old name</param>
        public void UpdateName(string oldName, Jalvador.CommunicationsLibrary.ICommunicationsContext context)
        {
            if (IsSystem)
                return;

            // A null oldName means a refresh only: the cached name is used as the old name, and
            // globals and other containers are not told about it.
            bool raiseVarNameChanged = oldName != null;
            oldName = oldName == null ? _cachedName : oldName;


            // the cache is out of date now, so invalidate it
            UnregisterAsNamedObject();       // unregister the old name at the container
            _cachedName = null;
            // Clearing the cache first makes DisplayName read the name from the database.
            _cachedName = DisplayName;
            RegisterAsNamedObject();    // register the new name with the container.
            if (oldName != _cachedName)
            {
                Container.SetDirty("IECVariable.UpdateName");
                NotifyPropertyChanged("DisplayName");
                UpdateSubElements(true);

                if (raiseVarNameChanged)
                    GlobalVariablesManager.ManagerForProject(Container.Project).OnVariablePropertyChanged(this, oldName);
                UpdateVarNameInFiles(oldName, raiseVarNameChanged, context);
            }
        }
        private bool _updatingVarNameInFiles = false;

        private void UpdateVarNameInFiles(string oldName, bool updateGlobals, Jalvador.CommunicationsLibrary.ICommunicationsContext context)
        {
            if (!Properties.Settings.Default.RenameVariablesInFiles)
                return;
            // The flag stops reentry when replacing text in files triggers another rename of this
            // variable.
            if (_updatingVarNameInFiles)
                return;
            try
            {
                _updatingVarNameInFiles = true;
                // Globals are renamed in every container of the project, and one failure is logged
                // without stopping the rest; other variables are renamed only within their own
                // group.
                if (updateGlobals && IsGlobal)
                {
                    foreach (var item in Container.Project.Items.OfType<IECContainer>())
                    {
                        try
                        {
                            item.ReplaceInFiles(oldName, DisplayName, 0u);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogMessage(LogMessageType.Warning, ex.Message, ex, LogMessageSystemInfo.ERROR);
                        }
                    }
                }
                else
                    Container.ReplaceInFiles(oldName, DisplayName, Group.ItemID);
            }
            finally
            {
                _updatingVarNameInFiles = false;
            }
        }

        #endregion
        #region IECObjectElement Overrides

        /// <summary>
        /// Overrides <see cref="IECObjectElement.DisplayName"/> to retrieve and store this object name.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                if (IsSystem)
                    return _sysName;       // for a system variable, just return the name

                if (!String.IsNullOrEmpty(_cachedName))
                    return _cachedName;     // use the cached name

                // Retrieve the name from dll, and store it in the cache
                UInt32 iTypeID = 0, iSize = 0, dwFlags = 0, dwGroupID = 0;
                using (Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.LockStringValueBuffer())
                {
                    _cachedName = PtrToString.PtrToStringUnicode(Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetVarDesc(Container.DbClient, Container.ProjectID, Group.ItemID, ItemID, ref dwGroupID, ref iTypeID, ref iSize, ref dwFlags));
                    return _cachedName;
                }
            }
            set
            {
                // We do not need to do anything if the name is the same
                if (String.Compare(DisplayName, value) == 0)
                    return;

                if (!IsSystem)
                {
                    // Empty names are refused, and so is a rename to the same name, tested above.
                    if (String.IsNullOrEmpty(value)) // We can't support empty variable names now - cannot do a mass change properly.
                        return;

                    // The lock is lifted for the rename and restored afterwards whatever RenameVar
                    // returns.
                    bool wasLocked = IsLocked;
                    if (wasLocked)
                        IsLocked = false;

                    var oldName = DisplayName;

                    using (new DisableOnlineChange(Container))   // disable online changes - changing the name will trigger a lot of changes to the pou
                    {
                        UInt32 retVal = Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.RenameVar(Container.DbClient, Container.ProjectID, Group.ItemID, ItemID, value);
                        IsLocked = wasLocked;
                        if (retVal == 0)    // Rename was successful, so update the name
                            UpdateName(oldName, null); // update the cached value in the object.
                    }
                }
                else    // This is a system variable - set a new name
                {
                    _sysName = value;
                    NotifyPropertyChanged("DisplayName");
                }
            }
        }

        /// <summary>
        /// Removes the variable from the project.
        /// </summary>
        public override void RemoveFromProject()
        {
            if (!IsSystem)
            {
                // The binding is cleared before deletion, because releasing its memory needs the
                // variable's data; Dispose comes last and unregisters the name.
                ClearBinding(true);
                Group.DeleteVariable(this);     // Removes the variable from the project.
                Dispose();     // dispose the object after removing from database
            }
        }
        #endregion
        #region IECObject Methods
        /// <summary>
        /// Returns a string containing a serialized variable.
        /// Used by drag and drop and for copy/paste of variables between PLC's.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (!IsSystem)
            {
                using (Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.LockStringValueBuffer())
                {
                    // The serialization buffer is shared per client, so it is read and released
                    // while the string buffer lock is held.
                    Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.SerializeVar(Container.DbClient, Container.ProjectID, Group.ItemID, ItemID);
                    string serializedString = Marshal.PtrToStringUni(Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetSerBuffer(Container.DbClient));
                    Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.ReleaseSerBuffer(Container.DbClient);
                    return serializedString;
                }
            }
            else
                return String.Empty;
        }

        /// <summary>
        /// Create variant data that represents a new variable ready for insertion in a group. Used when dragging from external lists.
        /// </summary>
        /// <param name="variableName"></param>
        /// <param name="variableType"></param>
        /// <returns></returns>
        public static string FormatSerializedString(string variableName, string variableType)
        {
            // Only tab, CR, LF and space are trimmed; a name made only of these gives an empty
            // string instead of serialized data.
            variableName = string.IsNullOrEmpty(variableName) ? string.Empty : variableName.Trim(new char[] { '\t', '\r', '\n', ' ' });
            if (string.IsNullOrEmpty(variableName))
                return string.Empty;
            return string.Format("var:T={0}\r\nvar:N={1}", variableType, variableName); // any type string will do
        }

        /// <summary>
        /// Create variant data that represents a new variable of type BOOL ready for insertion in a group. Used when dragging from external lists.
        /// </summary>
        /// <param name="variableName"></param>
        /// <returns></returns>
        public static string FormatSerializedString(string variableName)
        {
            return FormatSerializedString(variableName, "BOOL"); // any type string will do
        }

        /// <summary>
        /// Returns whether the variable is of the specified type.
        /// </summary>
        /// <param name="typeID">The type ID to check the variable against - If zero True is returned</param>
        /// <returns></returns>
        public bool IsOfType(uint typeID)
        {
            if (typeID == 0)
                return true;

            if (_isSystem)
                return typeID == Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.FindType(Container.DbClient, Container.ProjectID, _sysType);

            uint iTypeID = 0, iSize = 0, dwFlags = 0, dwGroupID = 0;
            using (Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.LockStringValueBuffer())
            {
                // Arguments are passed in a different order than elsewhere, but iTypeID is in the
                // same position, and only the type ID is used here.
                Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetVarDesc(Container.DbClient, Container.ProjectID, Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetVarGroup(Container.DbClient, Container.ProjectID, ItemID), ItemID, ref iTypeID, ref dwFlags, ref iSize, ref dwGroupID);
                if (iTypeID == 0)
                    return false;
                return iTypeID == typeID;
            }
        }
        public bool IsComplexType
        {
            get { return Container.IsComplexType(VariableType); }
        }

        public bool IsUDFBorStruct
        {
            get { return Container.IsUDFBorStruct(VariableType); }
        }

        public bool IsBitFieldOrEnum
        {
            get { return Container.IsBitField(VariableType) || Container.IsEnum(VariableType); }
        }

        public bool IsEnum
        {
            get { return Container.IsEnum(VariableType); }
        }

        public bool IsBitField
        {
            get { return Container.IsBitField(VariableType); }
        }

        public Type Type
        {
            get { return GetType(VariableType, Container); }
        }

        static public Type GetType(string variableType, IECContainer container)
        {
            // Convert IEC type name to a .NET type
            if (container.IsSimpleType(variableType))
            {
                if (SystemDataTypes.String.IsMatchType(variableType))
                {
                    return typeof(string);
                }
                if (string.Equals(variableType, "BOOL", StringComparison.OrdinalIgnoreCase))
                {
                    return typeof(bool);
                }
                if (string.Equals(variableType, "SINT", StringComparison.OrdinalIgnoreCase))
                {
                    return typeof(sbyte);
                }
                if (string.Equals(variableType, "USINT", StringComparison.OrdinalIgnoreCase) || string.Equals(variableType, "BYTE", StringComparison.OrdinalIgnoreCase))
                {
                    return typeof(byte);
                }
                if (string.Equals(variableType, "INT", StringComparison.OrdinalIgnoreCase))
                {
                    return typeof(short);
                }
                if (string.Equals(variableType, "UINT", StringComparison.OrdinalIgnoreCase) || string.Equals(variableType, "WORD", StringComparison.OrdinalIgnoreCase))
                {
                    return typeof(ushort);
                }
                if (string.Equals(variableType, "DINT", StringComparison.OrdinalIgnoreCase))
                {
                    return typeof(int);
                }
                if (string.Equals(variableType, "UDINT", StringComparison.OrdinalIgnoreCase) || string.Equals(variableType, "DWORD", StringComparison.OrdinalIgnoreCase))
                {
                    return typeof(uint);
                }
                if (string.Equals(variableType, "LINT", StringComparison.OrdinalIgnoreCase))
                {
                    return typeof(long);
                }
                if (string.Equals(variableType, "ULINT", StringComparison.OrdinalIgnoreCase) || string.Equals(variableType, "LWORD", StringComparison.OrdinalIgnoreCase))
                {
                    return typeof(ulong);
                }
                if (string.Equals(variableType, "REAL", StringComparison.OrdinalIgnoreCase))
                {
                    return typeof(float);
                }
                if (string.Equals(variableType, "LREAL", StringComparison.OrdinalIgnoreCase))
                {
                    return typeof(double);
                }
                if (string.Equals(variableType, "TIME", StringComparison.OrdinalIgnoreCase))
                {
                    return typeof(string);
                }
                // Simple types without a .NET mapping give null, as do types that are neither
                // simple, enum nor bit field; bit fields map by their base type.
                return null;
            }
            if (container.IsEnum(variableType))
            {
                return typeof(string);
            }
            if (container.IsBitField(variableType))
            {
                IECObjectBitField userType = container.FindUserType(variableType) as IECObjectBitField;
                if (userType == null)
                {
                    return null;
                }
                if (string.Equals(userType.BaseType, "SINT", StringComparison.OrdinalIgnoreCase))
                {
                    return typeof(sbyte);
                }
                if (string.Equals(userType.BaseType, "USINT", StringComparison.OrdinalIgnoreCase) || string.Equals(userType.BaseType, "BYTE", StringComparison.OrdinalIgnoreCase))
                {
                    return typeof(byte);
                }
                if (string.Equals(userType.BaseType, "INT", StringComparison.OrdinalIgnoreCase))
                {
                    return typeof(short);
                }
                if (string.Equals(userType.BaseType, "UINT", StringComparison.OrdinalIgnoreCase) || string.Equals(userType.BaseType, "WORD", StringComparison.OrdinalIgnoreCase))
                {
                    return typeof(ushort);
                }
                if (string.Equals(userType.BaseType, "DINT", StringComparison.OrdinalIgnoreCase))
                {
                    return typeof(int);
                }
                if (string.Equals(userType.BaseType, "UDINT", StringComparison.OrdinalIgnoreCase) || string.Equals(userType.BaseType, "DWORD", StringComparison.OrdinalIgnoreCase))
                {
                    return typeof(uint);
                }
                if (string.Equals(userType.BaseType, "LINT", StringComparison.OrdinalIgnoreCase))
                {
                    return typeof(long);
                }
                if (string.Equals(userType.BaseType, "ULINT", StringComparison.OrdinalIgnoreCase) || string.Equals(userType.BaseType, "LWORD", StringComparison.OrdinalIgnoreCase))
                {
                    return typeof(ulong);
                }
                return null;
            }
            return null;
        }

        #endregion

        // NOTE: This region contains all IECObjectVariable properties that require the project to be opened by the user.
        #region Propertis Requiring Opened Project.

        /// <summary>
        /// Should be called by the type when it is deleted.
        /// </summary>
        public void UpdateTypeName()
        {
            _cachedTypeName = null;
            NotifyPropertyChanged("VariableType");
        }

        /// <summary>
        /// Holds the cached variable type name.
        /// </summary>
        private string _cachedTypeName;

        /// <summary>
        /// Returns/sets the variable type - such as BOOL, INT, REAL, MyType...
        /// </summary>
        public string VariableType
        {
            get
            {
                if (IsSystem)
                    return _sysType;
                if (_cachedTypeName != null)
                    return _cachedTypeName;

                uint iTypeID = 0, iSize = 0, dwFlags = 0, dwGroupID = 0;

                using (Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.LockStringValueBuffer())
                {
                    Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetVarDesc(Container.DbClient, Container.ProjectID, Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetVarGroup(Container.DbClient, Container.ProjectID, ItemID), ItemID, ref iTypeID, ref dwFlags, ref iSize, ref dwGroupID);
                    if (iTypeID == 0)
                        return string.Empty;

                    IntPtr ptr = Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetTypeDesc(Container.DbClient, Container.ProjectID, iTypeID, out dwGroupID);
                    if (ptr == IntPtr.Zero)
                        return string.Empty;

                    string retVal = Marshal.PtrToStringUni(ptr);
                    _cachedTypeName = retVal;  // caches this value for use with the property getter.
                    return retVal;
                }
            }
            set
            {
                if (IsSystem)
                    return; // not to do for system variables

                _cachedTypeName = null;
                uint iTypeID = 0, iArraySize = 0, iSize = 0, dwFlags = 0;

                using (Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.LockStringValueBuffer())
                {
                    Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetVarDesc(Container.DbClient, Container.ProjectID, Group.ItemID, ItemID, ref iTypeID, ref iArraySize, ref iSize, ref dwFlags);
                }

                UInt32 newTypeID = Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.FindType(Container.DbClient, Container.ProjectID, value);
                // Nothing is written when the new type maps to the same type ID; _isTypeChanged is
                // cleared in that case.
                if (newTypeID != iTypeID)
                {
                    // _isTypeChanged tells StringLength's setter to keep the _oldSize taken here,
                    // so a type change followed by a length change is measured from the size
                    // before both.
                    _isTypeChanged = true;
                    int newVariableSpan = 0;

                    if (Manager != null)
                    {
                        _oldSize = Size;
                        // The new span is worked out with the current string length, before it is
                        // set to 255 or 0 below, so the size check can differ from what is finally
                        // stored.
                        newVariableSpan = Manager.CalculateSizeInBytes(value, iSize.ToString(), ArrayMultyDimension) / 8;
                    }
                    // A new STRING with no length gets 255, the same upper limit the StringLength
                    // setter enforces; any other type has its length set to 0.
                    if (string.Equals(value, "STRING", StringComparison.OrdinalIgnoreCase) && iSize == 0)
                    {
                        iSize = 255;
                    }
                    else if (!string.Equals(value, "STRING", StringComparison.OrdinalIgnoreCase))
                    {
                        iSize = 0;
                    }

                    var hasFreeBindingSpace = HasFreeBindingSpace(newVariableSpan, _oldSize, Jalvador.SharedLibrary.Properties.Localizable.StrCannotChangeDataType);
                    if (!hasFreeBindingSpace.Item1)
                    {
                        // _isTypeChanged is reset on rejection so that a later length change takes
                        // a fresh _oldSize.
                        _isTypeChanged = false;
                        return;
                    }
                    this._cachedTypeName = null;
                    this._cachedStringLength = null;
                    if (Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.SetVarDesc(Container.DbClient, Container.ProjectID, Group.ItemID, ItemID, newTypeID, iArraySize, iSize, dwFlags) == 0)          // attempt to reallocate the variable size
                    {

                        // STRING is left out here because the following StringLength change
                        // performs the reallocation.
                        if (!string.Equals(value, "STRING", StringComparison.OrdinalIgnoreCase) && !IsGlobal)
                        {
                            var manager = (Manager != null && HasBinding && Binding != null) ? Manager.Project.GetBindingManager(Binding.VariableBindingType) : null;
                            if (manager != null)
                            {
                                manager.ReallocateBinding(this, _oldSize, newVariableSpan);
                            }
                        }
                    }

                    // isCommentChanged is never set, so the Comment notification below does not
                    // fire; the Comment setter raises its own change.
                    int isCommentChanged = 0;
                    if (string.IsNullOrEmpty(Comment))  // if the comment is empty
                    {
                        var udft = Container.FindUserType(value);   // and it is a struct, udfb, etc.
                        if (udft != null)
                        {
                            string udftComment = udft.Comment;
                            if (!string.IsNullOrEmpty(udftComment)) // and the type have a comment, use the type comment.
                            {
                                Comment = udftComment;
                            }
                        }
                    }

                    // Arrays of complex types are switched off for tasks whose settings disallow
                    // them; this reenters the IsArray setter and its notifications.
                    ContainerTask containerTask = Container as ContainerTask;
                    if (containerTask != null && IsComplexType && IsArray && !containerTask.Settings.EnableArrayOfStructs)
                        IsArray = false;   // arrays of complex types are not enabled for this task.

                    UpdateSubElements(true);  // update the sub elements of the variable (if their types changed)
                    // Applying VariableBindingNone drops a binding that the new type can no longer
                    // support.
                    if (!CanHaveBinding && HasBinding)
                        VariableBindingNone.Instance.ApplyTo(this);    // clear binding info.
                    NotifyPropertyChanged("VariableType");
                    NotifyPropertyChanged("CanHaveInitialValue");
                    NotifyPropertyChanged("CanHaveBinding");
                    NotifyPropertyChanged("CanBeArray");
                    NotifyPropertyChanged("IsComplexType");
                    NotifyPropertyChanged("IsBitFieldOrEnum");
                    NotifyPropertyChanged("IsBitField");
                    NotifyPropertyChanged("IsEnum");
                    NotifyPropertyChanged("IsInitialValueEditable");
                    if (isCommentChanged != 0)
                        NotifyPropertyChanged("Comment");

                    if (!CanHaveInitialValue)
                        InitialValue = String.Empty;
                    if (!CanBeArray)
                        IsArray = false;
                    GlobalVariablesManager.ManagerForProject(Container.Project).OnVariablePropertyChanged(this, DisplayName);
                    // Setting TypeDefinition also sets InitialValue to null when the definition
                    // differs, so a type change clears the initial value.
                    TypeDefinition = Container.GetTypeCompletionList().GetTypeDefinition(VariableType);
                }
                else
                {
                    _isTypeChanged = false;
                }
            }
        }

        /// <summary>
        /// Text that does not parse as an integer is ignored and the length is left unchanged.
        /// </summary>
        string IBindingTarget.StringLength
        {
            get { return StringLength.ToString(); }
            set
            {
                var vb = this;
                int sl = vb.StringLength;
                if (Int32.TryParse(value, out sl))
                {
                    if (vb.StringLength != sl)
                        vb.StringLength = sl;
                }
            }
        }

        /// <summary>
        /// Returns/sets the string length - Value will always be 0 for types other than STRING.
        /// </summary>
        public int StringLength
        {
            get
            {
                if (IsSystem)
                    return _sysStringLength;

                if (_cachedStringLength.HasValue)
                    return _cachedStringLength.Value;

                uint iTypeID = 0, iSize = 0, dwFlags = 0, dwGroupID = 0;
                using (Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.LockStringValueBuffer())
                {
                    Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetVarDesc(Container.DbClient, Container.ProjectID, Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetVarGroup(Container.DbClient, Container.ProjectID, ItemID), ItemID, ref iTypeID, ref dwFlags, ref iSize, ref dwGroupID);
                    if (iTypeID == 0)
                    {
                        return (_cachedStringLength = 0).Value;
                    }

                    IntPtr ptr = Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetTypeDesc(Container.DbClient, Container.ProjectID, iTypeID, out dwGroupID);
                    if (ptr == IntPtr.Zero)
                    {
                        return (_cachedStringLength = 0).Value;
                    }
                    string typeName = Marshal.PtrToStringUni(ptr);

                    // The type name is compared case sensitively here, while the setter compares
                    // case insensitively.
                    return (_cachedStringLength = (string.Compare(typeName, "STRING", StringComparison.CurrentCulture) == 0) ? (int)iSize : 0).Value;
                }
            }
            set
            {
                if (IsSystem)
                    return; // not to do for system variables

                // If hard editing reset to default types to be sure of results
                _cachedTypeName = null;
                _cachedStringLength = null;

                if (string.Equals(VariableType, "STRING", StringComparison.OrdinalIgnoreCase))
                {
                    // STRING lengths are limited to 0 to 255; other types always store 0.
                    value = Math.Min(255, Math.Max(0, value));
                }
                else if (!string.Equals(VariableType, "STRING", StringComparison.OrdinalIgnoreCase))
                {
                    value = 0;
                }
                uint iTypeID = 0, iArraySize = 0, iSize = 0, dwFlags = 0;
                using (Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.LockStringValueBuffer())
                {
                    Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetVarDesc(Container.DbClient, Container.ProjectID, Group.ItemID, ItemID, ref iTypeID, ref iArraySize, ref iSize, ref dwFlags);
                }

                // value is compared with the stored length before any write, so repeating the same
                // length causes no database or binding work.
                if (value != iSize)
                {
                    int newVariableSpan = 0;
                    if (string.Equals(VariableType, "STRING", StringComparison.OrdinalIgnoreCase) && Manager != null)
                    {
                        // After a type change _oldSize already holds the size from before the type
                        // change, and is kept for the first length change that follows so the whole
                        // change is reallocated at once.
                        if (!_isTypeChanged)
                            _oldSize = Size;
                        newVariableSpan = Manager.CalculateSizeInBytes(VariableType, value.ToString(), ArrayMultyDimension) / 8;
                    }
                    // For non STRING types newVariableSpan stays 0 and the check still runs with
                    // that span.
                    var hasFreeBindingSpace = HasFreeBindingSpace(newVariableSpan, _oldSize, Jalvador.SharedLibrary.Properties.Localizable.StrCannotChangeDataType);
                    if (!hasFreeBindingSpace.Item1)
                    {
                        return;
                    }

                    iSize = (uint)value;
                    _isTypeChanged = false;
                    _cachedTypeName = null;
                    _cachedStringLength = null;
                    if (Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.SetVarDesc(Container.DbClient, Container.ProjectID, Group.ItemID, ItemID, iTypeID, iArraySize, iSize, dwFlags) == 0)          // attempt to reallocate the variable size
                    {
                        if (string.Equals(VariableType, "STRING", StringComparison.OrdinalIgnoreCase) && !IsGlobal)
                        {
                            var manager = (Manager != null && HasBinding && Binding != null) ? Manager.Project.GetBindingManager(Binding.VariableBindingType) : null;
                            if (manager != null)
                            {
                                manager.ReallocateBinding(this, _oldSize, newVariableSpan);
                            }
                        }
                    }
                    // Two notifications follow because the stored length and the type name come
                    // from the same descriptor and both caches were cleared.
                    NotifyPropertyChanged("VariableType");  // notify the type has changed since if string size changes to one that is smaller than the previous value - variable type given from database will become "string", if the variable was of another type, it will be retrieved from cache
                    NotifyPropertyChanged("StringLength");  // notify that the length has changed.

                    GlobalVariablesManager.ManagerForProject(Container.Project).OnVariablePropertyChanged(this, DisplayName);
                }
            }
        }

        public bool CanChangeType
        {
            get
            {
                if (Binding != null && !Binding.SupportsType(Container.GetTypeCompletionList().GetTypeDefinition(SystemDataTypes.UnsignedInteger.Name)))
                {
                    return false;
                }
                return true;
            }
        }
        #endregion

        #region IECObjectVariable Properties Requiring Opened Project And IEC_JALVADOR.LIB to be properly installed.

        /// <summary>
        /// Sets/Retrieves the variable comment
        /// </summary>
        public override string Comment
        {
            get
            {
                return base.Comment;
            }
            set
            {
                if (value != base.Comment)
                {
                    base.Comment = value;
                    GlobalVariablesManager.ManagerForProject(Container.Project).OnVariablePropertyChanged(this, DisplayName);
                }
            }
        }
        #endregion

        #region IECObjectVariable Properties Requiring a global variable.

        /// <summary>
        /// Retrieves the is JALVADOR global property for a global variable.
        /// </summary>
        public static bool IsJalvadorGlobalVariable(UInt32 dbClient, UInt32 projectID, UInt32 varID)
        {
            return (String.Compare(Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.GetProperty(dbClient, projectID, varID, 4097u), "true", true) == 0);
        }

        /// <summary>
        /// Returns a true bool if the variable is an old JALVADOR global.
        /// </summary>
        public bool IsJalvadorGlobal
        {
            get
            {
                return IsJalvadorGlobalVariable(Container.DbClient, Container.ProjectID, ItemID);
            }
            set
            {
                Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv.SetProperty(Container.DbClient, Container.ProjectID, ItemID, 4097u, value.ToString());
                NotifyPropertyChanged("IsJalvadorGlobal");
            }
        }

        #endregion
        #region IECObjectVariable Dependency Support Properties/Methods
        /// <summary>
        /// Checks if the variable is dependent on a specific type
        /// - Used for getting dependancies on types.
        /// </summary>
        /// <param name="typeId">The type id to check for dependency.</param>
        /// <returns>The <see cref="VariableTreeNode"/> that is dependent on the type supplied.</returns>
        public VariableTreeNode IsDependantOn(uint typeId)
        {
            return TreeNode == null ? null : IsDependantOn(TreeNode, typeId);
        }

        static VariableTreeNode IsDependantOn(VariableTreeNode node, uint typeID)
        {
            if (node.VariableTypeID == typeID)
                return node;
            if (node.SubItems != null)
            {
                if (node.SkipInPath)
                {
                    VariableTreeNode subNode = node.SubItems.FirstOrDefault();
                    if (subNode == null)
                        return null;
                    if (IsDependantOn(subNode, typeID) == null)
                        return null;
                    return node;
                }
                foreach (VariableTreeNode subNode in node.SubItems)
                {
                    VariableTreeNode retNode = IsDependantOn(subNode, typeID);
                    if (retNode != null)
                        return retNode;
                }
            }
            return null;
        }

        #endregion

        #region IECObjectVariable Sub Element Support - invalidates/updates the sub elements when the variable type changes

        /// <summary>
        /// <para>Method to be called when another variable has changed and you want to force an update on the sub elements.</para>
        /// <para>Called by such as the RootVariable class when a variable changes.</para>
        /// </summary>
        public void InvalidateSubElements()
        {
            if (_subElements != null)
            {
                VariableTreeNode subElements = _subElements;
                _subElements = null;
                NotifyPropertyChanged("TreeNode");
                subElements.Dispose();
            }
        }

        public void UpdateSubElements(bool force)
        {
            VariableTreeNode subElementsNode = this.TreeNode;
            if (subElementsNode != null)
                subElementsNode.UpdateNodeFromContext(force || (!IsArray && (IsComplexType || IsBitField)), false);
        }

        /// <summary>
        /// Returns the <see cref="VariableTreeNode"/> that describes the sub elements of this variable. 
        /// The node is created on first access.
        /// </summary>
        public VariableTreeNode TreeNode
        {
            get
            {
                VariableTreeNode nodeToReturn = _subElements;
                if (nodeToReturn == null)
                {
                    nodeToReturn = new VariableTreeNode(this, true, false);
                    _subElements = nodeToReturn;
                    NotifyPropertyChanged("TreeNode");
                }
                return nodeToReturn;
            }
        }

        /// <summary>
        /// Holds a reference to the sub elements of the variable (and their sub elements and so on...);
        /// </summary>
        private VariableTreeNode _subElements;

        #endregion

        #region IRuntimeValue
        /// <summary>
        /// Returns the latest variable value from the controller/debugger.
        /// </summary>
        public string RuntimeValue
        {
            get { return _runtimeValue; }
            private set
            {
                if (value != _runtimeValue)
                {
                    _runtimeValue = value;
                    NotifyPropertyChanged("RuntimeValue");
                }
            }
        }
        #endregion

        #region IModificationRuntimeValue
        public bool HasRuntimeValue
        {
            get { return !Group.IsStructureOrUnion && !Group.IsSubProgGroup && !IsSystem; }
        }
        public bool IsRuntimeValueValid
        {
            get { return !string.IsNullOrEmpty(RuntimeValue); }
        }
        #endregion

        #region IUpdatableRuntimeValue

        private int _lastUpdateTickCount = 0;

        /// <summary>
        /// Returns the source string of the variable. Always returns null.
        /// </summary>
        public string SourceString(Jalvador.CommunicationsLibrary.ICommunicationsContext context)
        {
            return null;
        }

        /// <summary>
        /// Called by the <see cref="IECDebugManager"/> when it receives a value from the API to set the <see cref="RuntimeValue"/> and generate a NotifyPropertyChanged("RuntimeValue")
        /// </summary>
        /// <param name="context">The current communications context to use. If null, the default will be used.</param>
        /// <param name="force">If True, the stored value will be updated regardless of cached state.</param>
        /// <returns>Always returns True.</returns>
        public bool UpdateRuntimeValue(Jalvador.CommunicationsLibrary.ICommunicationsContext context, bool force, string variableInstanceName)
        {
            if (IsSystem) return true;

            int currentTickCount = System.Environment.TickCount;
            // Updates are throttled to one per 100 ms; a tick count of 0 means no update yet, and
            // Unsubscribe resets it. Subtracting TickCount values keeps working across a wrap.
            if (_lastUpdateTickCount == 0 || (currentTickCount - _lastUpdateTickCount) > (100 /* MS */))
            {

                _lastUpdateTickCount = currentTickCount;
                string varName = GetVariablePath(variableInstanceName);

                // Task and global variables are looked up without a scope; others are scoped to
                // their group name.
                string tempValue = Container.DebugManager != null ? Container.DebugManager.GetStringValue(varName, Type, (IsTask || IsGlobal) ? string.Empty : Group.DisplayName) : string.Empty;
                RuntimeValue = tempValue;
            }

            return true;
        }

        /// <summary>
        /// Notifies listeners that the runtime value of the variable has changed.
        /// </summary>
        public void NotifyRuntimeValueChanged()
        {
            NotifyPropertyChanged("RuntimeValue");
            RuntimeValueChanged?.Invoke(this, new EventArgs());
        }

        public bool IsTask
        {
            get
            {
                return Group.IsTask;
            }

        }

        public bool IsLocal
        {
            get
            {
                return !IsTask && !IsGlobal;
            }
        }
        #endregion

        #region IDragDropSource
        /// <summary>
        /// Implements the IDragDropSource interface. This implementation creates a <see cref="VariableDataObject"/>
        /// ready to be dragged. Called by the mouse down logic.
        /// </summary>
        /// <param name="source">The drop requesting the drag.</param>
        public void DoDragDrop(DependencyObject source)
        {
            object data = VariableDataObject.CreateVariableDataObject(this);
            if (data != null)
            {
                DragDrop.DoDragDrop(source, data, DragDropEffects.Copy | DragDropEffects.Move);
            }
        }

        #endregion
        public bool CanForceRuntimeValue(string value, IECContainer project)
        {
            return project.DebugManager.CanSetStringValue(value, VariablePath);
        }

        public void ForceRuntimeValue(string value, IECContainer project)
        {
            project.DebugManager.SetStringValue(value, Type, VariablePath);
        }

        public event EventHandler RuntimeValueChanged;

        /// <summary>
        /// <para>Returns the OnlineID for the variable. A value of zero indicates that the variable is not subscribed for in the debug manager.</para>
        /// <para>Setting it to zero resets the subscriptions count.</para>
        /// </summary>
        public override uint OnlineID
        {
            get
            {
                return base.OnlineID;
            }
            set
            {
                base.OnlineID = value;
                if (value == 0)
                {
                    _subscriptionsCount = 0;
                }
            }
        }

        private int _subscriptionsCount = 0;

        /// <summary>
        /// <para>Subscribes the variable for runtime values in the debug manager.</para>
        /// </summary>
        /// <param name="context">The current communications context to use. If null, the default will be used.</param>
        public void Subscribe(Jalvador.CommunicationsLibrary.ICommunicationsContext context)
        {
            // The debug manager subscription is made only on the first Subscribe; later calls only
            // raise the count, so each Subscribe needs one Unsubscribe.
            if (OnlineID == 0)
            {
                OnlineID = Container.DebugManager.SubscribeFor(this, (IsTask || IsGlobal) ? string.Empty : Group.DisplayName);
            }
            _subscriptionsCount++;
        }

        /// <summary>
        /// <para>Removes one subscription; unsubscribes from the debug manager when no subscriptions are left.</para>
        /// </summary>
        public void Unsubscribe()
        {
            if (OnlineID != 0 && _subscriptionsCount > 0)
            {
                _subscriptionsCount--;
                // The real unsubscribe happens at count zero; setting OnlineID to 0 also resets
                // the count.
                if (_subscriptionsCount == 0)
                {
                    _lastUpdateTickCount = 0;
                    Container.DebugManager.UnsubscribeFor(this);
                    OnlineID = 0;
                }
            }
        }

        #region IRefCountedObject
        void IRefCountedObject.AddRef()
        {

        }

        void IRefCountedObject.RemoveRef()
        {

        }

        protected override void OnDispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // The name is unregistered on dispose so the container no longer resolves it to
                // this object.
                UnregisterAsNamedObject();
                if (_subElements != null)
                {
                    _subElements.Dispose();
                    _subElements = null;
                }
            }
            base.OnDispose(isDisposing);
        }
        #endregion

        #region Implementation of IFindReplaceMessage

        /// <summary>
        /// Asks IECVariable to create the correct appropriate instance of the <see cref="FindReplaceResult"/> class
        /// </summary>
        /// <param name="lineText"></param>
        /// <param name="lineNumber"></param>
        /// <param name="posLineStart"></param>
        /// <param name="posMatch"></param>
        /// <param name="matchLength"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public override FindReplaceResult CreateFindReplaceResult(string lineText, int lineNumber, int posLineStart, int posMatch, int matchLength, IFindReplaceTextParams search)
        {
            FindReplaceResult frr = base.CreateFindReplaceResult(lineText, lineNumber, posLineStart, posMatch, matchLength, search);
            frr.ElementTarget = CodeElement.Target.Variable; // override the element target and set it to what is considerated right for IECVariable
            return frr;
        }

        #endregion

        #region IECObjectTypedInstance members
        /// <summary>
        /// Returns the type name of the items in singular form.
        /// </summary>
        public override string ItemType
        {
            get
            {
                return Jalvador.PlugIns.IEC61131_3.Properties.Localizable.IDSTL_VARIABLE;
            }
        }
        #endregion

        public string Dimensions
        {
            get
            {
                return ArrayMultyDimension;
            }
            set
            {
                ArrayMultyDimension = value;
                NotifyPropertyChanged("Dimensions");
            }
        }

        #region Binding
        public bool IsGlobal
        {
            get { return Group.IsGlobal; }
        }

        public bool CanHaveBinding
        {
            get
            {
                // A binding is possible only for variables with no direction, that are not members
                // of a structure, union or UDFB group, whose type some known binding supports, and
                // that are not block nodes.
                return !IsInput && !IsOutput && !IsINOUT && !Group.IsStructureOrUnion && !Group.IsUDFBGroup && (VariableBindingFactory.GetKnownBindingTypes(BindingIsSupported).FirstOrDefault(f => f.SupportsType(Container.GetTypeCompletionList().GetTypeDefinition(VariableType))) != null) && (TreeNode == null || !TreeNode.IsBlock);
            }
        }

        public bool HasBinding
        {
            get
            {
                return ((Binding != null) && (((int)Binding.VariableBindingClass) != 0));
            }
        }

        public VariableBinding Binding
        {
            get
            {
                // The binding is created lazily from the profile name and cached;
                // VariableBindingNone is used when no profile matches, so Binding is never null
                // after this getter.
                if (_binding == null)
                {
                    if (!string.IsNullOrEmpty(ProfileName))
                    {
                        var profile = VariableBindingFactory.MatchBinding(this, BindingIsSupported, IsAutoBinding);

                        if (profile != null)
                        {
                            _binding = profile.CreateBinding(profile.ProfileName, Container.Project.GlobalData);
                            _binding.LoadFrom(this);
                        }
                    }
                    if (_binding == null)
                        _binding = VariableBindingNone.Instance;
                    NotifyPropertyChanged("HasBinding");
                    NotifyPropertyChanged("IsRetain");
                    NotifyPropertyChanged("APIAccess");
                }
                return _binding;
            }
        }

        /// <summary>
        /// Returns or sets the profile name for the binding.
        /// </summary>
        public string ProfileName
        {
            get
            {
                return IsSystem ? _systemProfile : NativeAPI.DBSrv.GetProperty(Container.DbClient, Container.ProjectID, ItemID, 2u);
            }
            private set
            {
                if (String.Compare(value, ProfileName) != 0)
                {
                    if (!IsSystem)
                    {
                        NativeAPI.DBSrv.SetProperty(Container.DbClient, Container.ProjectID, ItemID, 2u, value);
                        NotifyPropertyChanged("ProfileName");
                        Container.SetDirty("IECVariable.ProfileName");
                    }
                    else
                    {
                        _systemProfile = value;
                        NotifyPropertyChanged("ProfileName");
                    }
                }
            }

        }

        private string _systemProfile = String.Empty;

        public string VariablePath => Group.IsGlobalTaskOrRetain ? DisplayName : string.Format("{0}/{1}", Group.DisplayName, DisplayName);

        /// <summary>
        /// For UDFB groups a given instance name is only used when that instance is found, and null
        /// is returned otherwise; without an instance name, or outside UDFB groups, VariablePath is
        /// used.
        /// </summary>
        public string GetVariablePath(string instanceName) => Group.IsUDFBGroup && !Group.IsGlobalTaskOrRetain && Container != null ? !string.IsNullOrEmpty(instanceName) ? Container.FindVariableByPath(instanceName, string.Empty) != null ? string.Format("{0}.{1}", instanceName, DisplayName) : null : VariablePath : VariablePath;

        public string GroupName => Container.DisplayName;

        private VariableBinding _binding;



        public apiaccess_t APIAccess
        {
            get
            {
                uint value;
                if (uint.TryParse(NativeAPI.DBSrv.GetProperty(Container.DbClient, Container.ProjectID, ItemID, 4098u), out value))
                {
                    // API access uses bits 1 and 2 of option property 4098, e.g. options 5 gives
                    // (5 & 6) >> 1 = 2; bit 0 is retain and bit 3 auto binding.
                    const uint kAPIAccessMask = 6;
                    // shift the value to the right.
                    return (apiaccess_t)((value & kAPIAccessMask) >> 1);
                }
                else
                    return 0;
            }
            set
            {
                uint val = (uint)value;
                // Values above 3 do not fit the two bit field and are rejected.
                if (val > 3)
                    throw new ArgumentOutOfRangeException("value", Properties.Localizable.StrEnumValueMustBeBetween0And3_);

                if (APIAccess != value)
                {
                    uint options;
                    // Unparseable options are treated as 0, so a corrupt value loses its other
                    // bits on write.
                    if (uint.TryParse(NativeAPI.DBSrv.GetProperty(Container.DbClient, Container.ProjectID, ItemID, 4098u), out options))
                    {
                        const uint kAPIAccessMask = 6;
                        options = ((options & ~kAPIAccessMask) | ((val << 1) & kAPIAccessMask));
                    }
                    else
                    {
                        options = 0;
                        const uint kAPIAccessMask = 6;
                        options = ((options & ~kAPIAccessMask) | ((val << 1) & kAPIAccessMask));
                    }
                    NativeAPI.DBSrv.SetProperty(Container.DbClient, Container.ProjectID, ItemID, 4098u, options.ToString());
                    NotifyPropertyChanged("APIAccess");
                }
            }
        }

        /// <summary>
        /// Returns/sets whether the variable is a persistent variable managed by the binding
        /// </summary>
        public bool IsRetain
        {
            get
            {
                uint options;
                return (uint.TryParse(NativeAPI.DBSrv.GetProperty(Container.DbClient, Container.ProjectID, ItemID, 4098u), out options) && ((options & 1U) != 0));
            }
            set
            {
                if (IsRetain != value)
                {
                    uint retentVal;
                    if (!uint.TryParse(NativeAPI.DBSrv.GetProperty(Container.DbClient, Container.ProjectID, ItemID, 4098u), out retentVal))
                    {
                        retentVal = 0;
                    }

                    if (value)
                        retentVal |= 1U;
                    else
                        retentVal &= 0xFFFFFFFE;    // the lowest bit is cleared.
                    NativeAPI.DBSrv.SetProperty(Container.DbClient, Container.ProjectID, ItemID, 4098u, retentVal.ToString());
                    NotifyPropertyChanged("IsRetain");
                }
            }
        }

        public bool IsAutoBinding
        {
            get
            {
                uint options;
                return (uint.TryParse(NativeAPI.DBSrv.GetProperty(Container.DbClient, Container.ProjectID, ItemID, 4098u), out options) && ((options & 8U) != 0));
            }
            set
            {
                uint options;
                if (!uint.TryParse(NativeAPI.DBSrv.GetProperty(Container.DbClient, Container.ProjectID, ItemID, 4098u), out options))
                {
                    options = 0;
                }
                // The value assigned is not used; the auto bit always follows the current
                // binding's IsAuto.
                if (Binding?.IsAuto ?? false)
                    options |= 8U;
                else
                    options &= 0xfffffff7;

                NativeAPI.DBSrv.SetProperty(Container.DbClient, Container.ProjectID, ItemID, 4098u, options.ToString());
            }
        }

        /// <summary>
        /// Returns the size in bytes of the current variable
        /// </summary>
        public Int32 Size
        {
            get
            {
                // Manager gives a size in bits, so dividing by 8 gives bytes.
                return Manager.CalculateSizeInBytes(VariableType, StringLength.ToString(), ArrayMultyDimension) / 8;
            }
        }
        /// <summary>
        /// Clears the binding information for the variable.
        /// </summary>
        public VariableBinding ClearBinding(bool dispose)
        {
            VariableBinding oldBinding = _binding;

            // de-allocate shared memory
            if (oldBinding != null && oldBinding.VariableBindingType != BindingType.None && !IsGlobal)
            {
                var manager = Container?.Project?.GetBindingManager(oldBinding.VariableBindingType);
                if (manager != null)
                    manager.DeallocateBinding(this);
            }
                        
            // Clearing the field makes the next Binding access rebuild it from the profile, which
            // is now empty, so it becomes VariableBindingNone.
            _binding = null;            // Set binding object to null - so next time a binding is needed - one will be created.

            bool changed = ClearEmbeddedProfile();
            bool changed2 = ClearSharedMemoryBinding();
            // ClearSharedMemoryBinding always returns true, so RaiseBindingChanged always runs
            // here.
            if (changed || changed2)
            {
                RaiseBindingChanged();
            }
            return oldBinding;
        }

        private bool ClearEmbeddedProfile()
        {
            bool changed = false;
            if (this.ProfileName != string.Empty)
            {
                this.ProfileName = string.Empty;
                changed = true;
            }
            if (this.EmbeddedProfile != string.Empty)
            {
                this.EmbeddedProfile = string.Empty;
                changed = true;
            }
            return changed;
        }

        private bool ClearSharedMemoryBinding()
        {
            return true;
        }

        /// <summary>
        /// Applies a <see cref="VariableBinding"/> to the current variable.
        /// </summary>
        /// <param name="binding">The <see cref="VariableBinding"/> to apply.</param>
        /// <param name="profileName">The profile name to set.</param>
        /// <param name="profile">the profile data to set.</param>
        public VariableBinding ApplyProfile(VariableBinding binding, string profileName, string profile,bool sharedMemory)
        {
            bool changed = false;

            var oldBinding = _binding;

            // When the same binding is applied again, a loaded clone is returned as the previous
            // state, so callers can undo changes to its settings.
            if (binding == _binding)   // if the same binding, keep a copy of its current state as the old binding.
            {
                oldBinding = this._binding.Clone(Container.Project.GlobalData);
                oldBinding.LoadFrom(this);
            }
            else
            {
                _binding = binding;
                changed = true;
                // allocate new memory if the binding requires it
                if (binding.VariableBindingType != BindingType.None && !IsGlobal)
                {
                    var manager = Container.Project.GetBindingManager(binding.VariableBindingType);
                    if (manager != null)
                        manager.AllocateBinding(this);
                }
            }
            // With shared memory the profile name and embedded profile are not touched.
            if (!sharedMemory)
            {
                if (ProfileName != profileName)
                {
                    ProfileName = profileName;
                    changed = true;
                }

                if (EmbeddedProfile != profile) // embedded profile is an absolut - if the profile is not set in the profilename - it is in embeddedprofile. No further logic needed.
                {
                    EmbeddedProfile = profile;
                    changed = true;
                }
            }

            if (changed)
                RaiseBindingChanged();
            return oldBinding;
        }

        public void RaiseBindingChanged()
        {
            NotifyPropertyChanged("Binding");
            NotifyPropertyChanged("HasBinding");
            NotifyPropertyChanged("IsRetain");
            NotifyPropertyChanged("APIAccess");
            NotifyPropertyChanged("CanChangeType");
            NotifyPropertyChanged("CanChangeDimensions");

            // RaiseBindingChanged must run after _binding is set, because IsAutoBinding is written
            // from the current binding and goes to the database.
            IsAutoBinding = Binding.IsAuto;
        }

        public IEnumerable<Tuple<string, bool>> CheckBinding(VariableBinding binding, IController controller, IEnumerable<BindingIndexes> excludeCollection)
        {
            IEnumerable<Tuple<string, bool>> result = null;

            VariableBindingCheck vbc = new VariableBindingCheck(this, Group, controller, true, excludeCollection);

            if (binding != null)
            {

                result = vbc.Check(binding)?.Select(err => Tuple.Create<string, bool>(err.Description,err.CanBeOmitted));
                binding.SetIssues(result?.Select(err => err.Item1));
            }
            return result;
        }

        public IEnumerable<CompatibilityIssue> CheckBindingCI(VariableBinding binding, IController controller, IEnumerable<BindingIndexes> excludeCollection)
        {
            IEnumerable<CompatibilityIssue> result = null;

            VariableBindingCheck vbc = new VariableBindingCheck(this, Group, controller, false, excludeCollection);

            if (binding != null)
            {
                result = vbc.Check(binding);
                if (result != null && result.Any())
                {
                    binding.SetIssues(result.Select(issue => issue.Description));
                }
            }
            return result;
        }

        #endregion

        #region IBindingTarget members
        /// <summary>
        /// Checks whether the <see cref="Binding"/> has enough free space for the new size of the variable. If not, a message is shown when requested.
        /// </summary>
        /// <param name="newSize">New size of the binding target.</param>
        /// <param name="oldSize">The old size of the variable before the reallocation</param>
        /// <returns>Returns if can be reallocated.</returns>
        public Tuple<bool, string> HasFreeBindingSpace(int newSize, int oldSize, string errorMessage, bool showMessage = true)
        {
            
            // Globals always pass, since they get no binding memory.
            if (IsGlobal)
                return new Tuple<bool, string>(true, string.Empty); 
            
            if (Binding != null && Binding.VariableBindingType != BindingType.None)
            {
                var manager = Manager.Project?.GetBindingManager(Binding.VariableBindingType);
                if (manager != null)
                {
                    string errMsg;
                    if (!manager.HasFreeBindingSpace(Binding, newSize, oldSize, Manager.AutoBindingMode, BindingManager.CreateBindingIndexesCollection(new List<IBindingTarget>() { this }), out errMsg))
                    {
                        if (showMessage)
                        {
                            if (Binding.IsAuto)
                            {
                                GlobalData_ResourceDictionary.ShowOutOfFreeMemoryMessage(manager, Manager?.Project);
                            }
                            else
                            {
                                MPMessageBox.Show(MPMessageBox.Outlook.Warning, Manager.Project.MainWindow.Window, errorMessage, errMsg, true);
                            }
                        }
                        return new Tuple<bool, string>(false, errMsg);
                    }
                } 
            }
            // The success result returns the given error message, not an empty string, so callers
            // should only test Item1.
            return new Tuple<bool, string>(true, errorMessage);
        }
        #endregion

        private bool IsVisibleInPOU(IECObjectPOU p)
        {
            // A POU sees this variable only inside the same container, and only if the variable is
            // global, task or retain, or lives in the POU's own group.
            return p.Container == this.Container ? this.Group.IsGlobalTaskOrRetain || string.Compare(p.DisplayName, this.Group.DisplayName) == 0 : false;
        }
    }
}
