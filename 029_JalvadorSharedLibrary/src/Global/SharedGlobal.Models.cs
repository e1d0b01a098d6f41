/*
 * Organises binding targets for display and describes the built-in data types, with their parsing
 * and value checks. VariablesContainer groups targets by the part of their path before the first
 * '/'. A parent keeps pathless targets itself and puts each group in a non-parent inner container.
 * Through PropertyChanged events it recomputes one access summary for the whole tree.
 * SystemDataTypes is a static, lock-guarded list of type descriptors. Each SystemDataType<T>
 * strips an optional "NAME#" constant prefix and then parses the text through its own delegate.
 * Its minimum, maximum and description are filled in when it is built.
 */
using Pelrorix.Windows;
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.MathLib;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary.Global
{
    /// <summary>
    /// Only a container built as a parent groups targets, reloads and gets a view source. The inner
    /// containers it creates are always non-parents. They hold the targets of one path prefix each,
    /// so the tree is at most two levels deep.
    /// </summary>
    public class VariablesContainer : NotifyPropertyChangedBase, IDisposable
    {
        bool _isParent;
        ObservableCollection<IBindingTarget> _variables = new ObservableCollection<IBindingTarget>();
        ObservableCollection<VariablesContainer> _innerContainers = new ObservableCollection<VariablesContainer>();
        CompositeCollection _variablesCC;
        CollectionViewSource _variablesCVS;
        IVariableBindingInfoService _bindingsOwner;
        GlobalDataManager _globalDataManager;
        
        /// <summary>
        /// A non-parent is visible only while it holds variables. A parent is visible when it holds
        /// direct variables or when any inner container is visible. Because the check recurses, an
        /// empty parent with only empty inner containers is hidden.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                if (!IsParent)
                {
                    return _variables.Any();
                }
                else if (!_variables.Any())
                {
                    return _innerContainers.Any(ic => ic.IsVisible);
                }
                else
                {
                    return true;
                }                
            }
        }

        public bool IsParent
        {
            get
            {
                return _isParent;
            }
        }

        public string Container { get; set; }

        public GlobalDataManager GlobalData { get { return _globalDataManager; } }

        /// <summary>
        /// Computed on every read, never cached. The APIAccess of the first direct variable sets
        /// the reference value. Every later direct variable, and every variable of every inner
        /// container, must match it, and the first mismatch returns custom at once. Example: read,
        /// read, read gives read_all, while read, read, write gives custom. With no variables
        /// anywhere the result is none.
        /// </summary>
        public ContainerUnifiedApiAccess ContainerUnifiedApiAccess
        {
            get
            {
                bool isFirst = true;
                apiaccess_t apiAccessType = apiaccess_t.none;
                ContainerUnifiedApiAccess uniAccessType = ContainerUnifiedApiAccess.none;

                foreach (var iterV in Variables)
                {
                    if (isFirst)
                    {
                        switch (iterV.APIAccess)
                        {
                            case apiaccess_t.read_write:
                                apiAccessType = apiaccess_t.read_write;
                                uniAccessType = ContainerUnifiedApiAccess.read_write_all;
                                break;
                            case apiaccess_t.read:
                                apiAccessType = apiaccess_t.read;
                                uniAccessType = ContainerUnifiedApiAccess.read_all;
                                break;
                            case apiaccess_t.write:
                                apiAccessType = apiaccess_t.write;
                                uniAccessType = ContainerUnifiedApiAccess.write_all;
                                break;
                            case apiaccess_t.none:
                                apiAccessType = apiaccess_t.none;
                                uniAccessType = ContainerUnifiedApiAccess.none;
                                break;
                            // An access value not listed above leaves the reference at none, so
                            // later variables are compared against none.
                            default: break;
                        }
                    }
                    isFirst = false;
                    if (iterV.APIAccess != apiAccessType)
                    {
                        uniAccessType = ContainerUnifiedApiAccess.custom;
                        return uniAccessType;
                    }
                }

                // The inner variables are compared against the reference from the direct
                // variables. With no direct variables the reference stays none, so any inner
                // variable with another access gives custom.
                if (_innerContainers.Any())
                {
                    foreach (var iterIC in _innerContainers)
                    {
                        foreach (var iterV in iterIC.Variables)
                        {
                            if (iterV.APIAccess != apiAccessType)
                            {
                                uniAccessType = ContainerUnifiedApiAccess.custom;
                                return uniAccessType;
                            }
                        }
                    }
                }

                return uniAccessType;
            }
        }

        /// <summary>
        /// ContainerUnifiedApiAccess has no backing field, so raising this notification is what
        /// makes bindings read it again and recompute it.
        /// </summary>
        public void NotifyContainerUnifiedApiAccess()
        {
            NotifyPropertyChanged(nameof(ContainerUnifiedApiAccess));
        }

        public IEnumerable<IBindingTarget> Variables
        {
            get
            {
                return _variables;
            }
        }

        /// <summary>
        /// Returns null when no bindings owner was given; the two smaller constructors never set
        /// one.
        /// </summary>
        public IDisposable BeginBatchBindingEditing() => _bindingsOwner?.BeginBatchBindingEditing();

        public IEnumerable<VariablesContainer> InnerContainers
        {
            get
            {
                return _innerContainers;
            }
        }

        public CollectionViewSource VariablesContainerCVS
        {
            get
            {
                return _variablesCVS;
            }
        }

        /// <summary>
        /// Variables are loaded before the composite is built. The CollectionViewSource lists the
        /// direct variables first, then the inner containers. Non-parent containers leave
        /// VariablesContainerCVS null.
        /// </summary>
        public VariablesContainer(string container, IEnumerable<IBindingTarget> variables, bool isParent, IVariableBindingInfoService bindingsOwner, GlobalDataManager globalDataManager)
        {
            Container = container;
            _isParent = isParent;
            _bindingsOwner = bindingsOwner;
            _globalDataManager = globalDataManager;

            LoadVariables(variables);

            if (_isParent)
            {
                _variablesCC = new CompositeCollection
                {
                    new CollectionContainer { Collection=Variables},
                    new CollectionContainer { Collection=InnerContainers},
                };

                _variablesCVS = new CollectionViewSource
                {
                    Source = _variablesCC
                };
            }
        }

        /// <summary>
        /// Used for inner containers. It holds the single variable and subscribes its own handler
        /// to it.
        /// </summary>
        public VariablesContainer(string container, IBindingTarget variable, bool isParent, GlobalDataManager globalDataManager)
        {
            Container = container;
            _isParent = isParent;
            _globalDataManager = globalDataManager;
            AddVaraible(variable);
        }

        /// <summary>
        /// Starts with no variables. IsVisible stays false until variables are added.
        /// </summary>
        public VariablesContainer(string container, GlobalDataManager globalDataManager)
        {
            Container = container;
            _isParent = false;
            _globalDataManager = globalDataManager;
        }

        /// <summary>
        /// Does nothing for non-parents. A path without '/' stays in this container. "Main/count"
        /// goes to the inner container named "Main", which is created on its first use. Only the
        /// first segment is used for grouping, so "A/b/c" goes under "A". The parent also
        /// subscribes to targets in inner containers, so their APIAccess changes reach its summary.
        /// </summary>
        void LoadVariables(IEnumerable<IBindingTarget> variables)
        {
            if (_isParent)
            {
                foreach (var v in variables)
                {
                    if (!v.VariablePath.Contains('/'))
                    {
                        AddVaraible(v);
                    }
                    else
                    {
                        var programName = v.VariablePath.Split('/')[0];
                        var variableName = v.VariablePath.Split('/')[1];

                        var innerContainerLoaded = _innerContainers.FirstOrDefault(c => c.Container == programName);

                        if (innerContainerLoaded == null)
                        {
                            innerContainerLoaded = new VariablesContainer(programName, v, false, _globalDataManager);
                            _innerContainers.Add(innerContainerLoaded);
                        }
                        else
                        {
                            innerContainerLoaded.AddVaraible(v);
                        }
                        v.PropertyChanged += Variable_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Delete removes the variable only if it is present. AddOrUpdate calls AddVaraible unless a
        /// global variable is already present.
        /// Any other modification type changes nothing. None of this happens unless this container
        /// is a parent.
        /// </summary>
        public void ReloadVariables(IBindingTarget bindingTargetChanged, GlobalDataManager.ModificationType modificationType)
        {
            // Only parent containers react.
            if (_isParent)
            {
                if (!bindingTargetChanged.VariablePath.Contains('/'))
                {
                    // The Contains check keeps a Delete of an unknown target from unsubscribing a
                    // handler that was never attached.
                    if (_variables.Contains(bindingTargetChanged) && modificationType == GlobalDataManager.ModificationType.Delete)
                    {
                        _variables.Remove(bindingTargetChanged);
                        bindingTargetChanged.PropertyChanged -= Variable_PropertyChanged;
                    }
                    else if (modificationType == GlobalDataManager.ModificationType.AddOrUpdate && !_variables.Contains(bindingTargetChanged))
                    {
                        AddVaraible(bindingTargetChanged);
                    }
                }
                else
                {
                    // A target with a path is sent to the inner container named after its first
                    // segment. When none exists, a new one is created that already holds the
                    // target.
                    var programName = bindingTargetChanged.VariablePath.Split('/')[0];
                    var innerContainerLoaded = _innerContainers.FirstOrDefault(c => c.Container == programName);

                    if (innerContainerLoaded == null)
                    {
                        innerContainerLoaded = new VariablesContainer(programName, bindingTargetChanged, false, _globalDataManager);
                        _innerContainers.Add(innerContainerLoaded);
                    }
                    else
                    {
                        if (innerContainerLoaded.Variables.Contains(bindingTargetChanged) && modificationType == GlobalDataManager.ModificationType.Delete)
                        {
                            innerContainerLoaded._variables.Remove(bindingTargetChanged);
                            bindingTargetChanged.PropertyChanged -= Variable_PropertyChanged;
                        }
                        else if (modificationType == GlobalDataManager.ModificationType.AddOrUpdate)
                        {
                            innerContainerLoaded.AddVaraible(bindingTargetChanged);
                        }
                    }

                    // An inner container left without variables is dropped from the tree. The
                    // parent also unsubscribes from the target that caused the change.
                    if (!innerContainerLoaded.IsVisible)
                    {
                        _innerContainers.Remove(innerContainerLoaded);
                        bindingTargetChanged.PropertyChanged -= Variable_PropertyChanged;
                    }
                }

                // InnerContainers and Variables return the same collection objects, so these
                // explicit notifications are what make property bindings re-read them. The access
                // summary is raised too, because membership changes can alter it.
                NotifyPropertyChanged(nameof(InnerContainers));
                NotifyPropertyChanged(nameof(Variables));
                NotifyContainerUnifiedApiAccess();
            }
        }

        /// <summary>
        /// Toggles an inner container by program name. An existing one with that name is removed.
        /// Otherwise a new empty container is built and added only if it reports itself visible.
        /// </summary>
        public void ReloadPrograms(INamedItem namedTargetChanged)
        {
            if (_isParent)
            {
                var innerContainerLoaded = _innerContainers.FirstOrDefault(x => x.Container == namedTargetChanged.ItemName);

                if (innerContainerLoaded == null)
                {
                    innerContainerLoaded = new VariablesContainer(namedTargetChanged.ItemName, _globalDataManager);
                    if (innerContainerLoaded.IsVisible)
                    {
                        _innerContainers.Add(innerContainerLoaded);
                    }
                }
                else
                {
                    _innerContainers.Remove(innerContainerLoaded);
                }

                NotifyPropertyChanged(nameof(InnerContainers));
                NotifyPropertyChanged(nameof(Variables));
                NotifyContainerUnifiedApiAccess();
            }
        }

        /// <summary>
        /// Clears and rebuilds both collections from the full set in one pass. Unlike
        /// LoadVariables, it attaches no parent handler to targets placed in inner containers.
        /// </summary>
        public void RefreshVariables(IEnumerable<IBindingTarget> variables)
        {
            if (_isParent)
            {
                _variables.Clear();
                _innerContainers.Clear();

                foreach (var v in variables)
                {
                    if (!v.VariablePath.Contains('/'))
                    {
                        AddVaraible(v);
                    }
                    else
                    {
                        var programName = v.VariablePath.Split('/')[0];
                        var variableName = v.VariablePath.Split('/')[1];

                        var innerContainerLoaded = _innerContainers.FirstOrDefault(c => c.Container == programName);

                        if (innerContainerLoaded == null)
                        {
                            innerContainerLoaded = new VariablesContainer(programName, v, false, _globalDataManager);
                            _innerContainers.Add(innerContainerLoaded);
                        }
                        else
                        {
                            innerContainerLoaded.AddVaraible(v);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only APIAccess changes matter here, because the access summary is the only derived value
        /// that depends on variable properties.
        /// </summary>
        void Variable_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IBindingTarget.APIAccess))
            {
                NotifyContainerUnifiedApiAccess();
            }            
        }

        /// <summary>
        /// Does not check for duplicates. Each call adds one more subscription, which a Delete in
        /// ReloadVariables or a call to Dispose must undo.
        /// </summary>
        void AddVaraible(IBindingTarget variable)
        {
            _variables.Add(variable);
            variable.PropertyChanged += Variable_PropertyChanged;
        }

        /// <summary>
        /// Removes this container's handler from its own variables and from the variables of its
        /// inner containers. The parent subscribed to the latter in LoadVariables.
        /// </summary>
        public void Dispose()
        {
            foreach (var v in Variables)
            {
                v.PropertyChanged -= Variable_PropertyChanged;
            }

            foreach (var ic in _innerContainers)
            {
                foreach (var v in ic.Variables)
                {
                    v.PropertyChanged -= Variable_PropertyChanged;
                }
            }
        }
    }

    public static class SystemDataTypes
    {
        /// <summary>
        /// Static fields are initialised in order of declaration, before the static constructor
        /// runs. So this list and every descriptor below already exist when the constructor
        /// collects them.
        /// </summary>
        static readonly List<ISystemDataType> _allTypes = new List<ISystemDataType>();

        public static readonly SystemDataType<bool> Boolean = new SystemDataType<bool>("BOOL", bool.TryParse, 1, false, true);

        /// <summary>
        /// Integer types first turn IEC base prefixes (2#, 8#, 16#) into decimal text, then use the
        /// framework TryParse of the same CLR type. USINT and BYTE both map to byte, and they
        /// differ only by keyword.
        /// </summary>
        public static readonly SystemDataType<sbyte> SmallSignedInteger =
            new SystemDataType<sbyte>("SINT", (string value, out sbyte parsedValue) => sbyte.TryParse(ConvertNumberToDecimalRepresentation(value, typeof(sbyte)), out parsedValue), 1);

        public static readonly SystemDataType<byte> SmallUnsignedInteger =
            new SystemDataType<byte>("USINT", (string value, out byte parsedValue) => byte.TryParse(ConvertNumberToDecimalRepresentation(value, typeof(byte)), out parsedValue), 1);

        public static readonly SystemDataType<byte> Byte =
            new SystemDataType<byte>("BYTE", (string value, out byte parsedValue) => byte.TryParse(ConvertNumberToDecimalRepresentation(value, typeof(byte)), out parsedValue), 1);

        public static readonly SystemDataType<short> SignedInteger =
            new SystemDataType<short>("INT", (string value, out short parsedValue) => short.TryParse(ConvertNumberToDecimalRepresentation(value, typeof(short)), out parsedValue), 2);

        public static readonly SystemDataType<ushort> UnsignedInteger =
            new SystemDataType<ushort>("UINT", (string value, out ushort parsedValue) => ushort.TryParse(ConvertNumberToDecimalRepresentation(value, typeof(ushort)), out parsedValue), 2);

        public static readonly SystemDataType<ushort> Word =
            new SystemDataType<ushort>("WORD", (string value, out ushort parsedValue) => ushort.TryParse(ConvertNumberToDecimalRepresentation(value, typeof(ushort)), out parsedValue), 2);

        public static readonly SystemDataType<int> SignedInteger32bits =
            new SystemDataType<int>("DINT", (string value, out int parsedValue) => int.TryParse(ConvertNumberToDecimalRepresentation(value, typeof(int)), out parsedValue), 4);

        public static readonly SystemDataType<uint> UnsignedInteger32bits =
            new SystemDataType<uint>("UDINT", (string value, out uint parsedValue) => uint.TryParse(ConvertNumberToDecimalRepresentation(value, typeof(uint)), out parsedValue), 4);

        public static readonly SystemDataType<uint> DoubleWord =
            new SystemDataType<uint>("DWORD", (string value, out uint parsedValue) => uint.TryParse(ConvertNumberToDecimalRepresentation(value, typeof(uint)), out parsedValue), 4);

        public static readonly SystemDataType<ulong> LongWord =
            new SystemDataType<ulong>("LWORD", (string value, out ulong parsedValue) => ulong.TryParse(ConvertNumberToDecimalRepresentation(value, typeof(ulong)), out parsedValue), 8);

        public static readonly SystemDataType<long> LongSignedInteger =
            new SystemDataType<long>("LINT", (string value, out long parsedValue) => long.TryParse(ConvertNumberToDecimalRepresentation(value, typeof(long)), out parsedValue), 8);

        public static readonly SystemDataType<ulong> LongUnsignedInteger =
            new SystemDataType<ulong>("ULINT", (string value, out ulong parsedValue) => ulong.TryParse(ConvertNumberToDecimalRepresentation(value, typeof(ulong)), out parsedValue), 8);

        /// <summary>
        /// The floating-point types pass text straight to the framework TryParse, so base prefixes
        /// are not converted for them.
        /// </summary>
        public static readonly SystemDataType<float> SinglePrecisionFloatingPoint = new SystemDataType<float>("REAL", float.TryParse, 4);

        public static readonly SystemDataType<double> DoublePrecisionFloatingPoint = new SystemDataType<double>("LREAL", double.TryParse, 8);

        public static readonly TimeDataType TimeOfDay = new TimeDataType();

        public static readonly StringDataType String = new StringDataType();

        /// <summary>The IEC type name of String, as the ST parser compares it.</summary>
        public const string STRING = "STRING";

        /// <summary>
        /// The built-in types are sorted by Name once. Types added later through RegisterType or
        /// RegisterTypes are appended in arrival order, unsorted.
        /// </summary>
        static SystemDataTypes()
        {
            ISystemDataType[] allT = { Boolean, SmallSignedInteger, SmallUnsignedInteger, Byte, SignedInteger, UnsignedInteger,
                                Word, SignedInteger32bits, UnsignedInteger32bits, DoubleWord, LongWord, LongSignedInteger,
                                LongUnsignedInteger, SinglePrecisionFloatingPoint, DoublePrecisionFloatingPoint, TimeOfDay, String };
            _allTypes.AddRange(allT.OrderBy(item => item.Name));
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while other threads
        /// register types.
        /// </summary>
        public static IEnumerable<ISystemDataType> AllTypes
        {
            get
            {
                lock (_allTypes)
                    return _allTypes.ToArray();
            }
        }

        /// <summary>
        /// Null or empty names give null. Otherwise the first type whose IsMatchType accepts the
        /// name wins. For SystemDataType that check ignores case, so "dint" finds DINT, and an
        /// earlier type shadows a later one registered with the same name.
        /// </summary>
        public static ISystemDataType GetTypeByName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            return _allTypes.FirstOrDefault(item => item.IsMatchType(name));
        }

        public static void RegisterType(ISystemDataType type)
        {
            lock (_allTypes)
                _allTypes.Add(type);
        }

        public static void RegisterTypes(IEnumerable<ISystemDataType> types)
        {
            lock (_allTypes)
                _allTypes.AddRange(types);
        }

        /// <summary>
        /// number must not be null, because StartsWith is called on it directly. Only the prefixes
        /// 2#, 8# and 16# are recognised, and they are checked in that order. When a converter
        /// returns DependencyProperty.UnsetValue, the original text comes back unchanged. The
        /// caller's integer TryParse then fails on the '#'. Text without a prefix passes through as
        /// is.
        /// </summary>
        public static string ConvertNumberToDecimalRepresentation(string number, Type targetType)
        {
            if (number.StartsWith("2#"))
            {
                var convertedNum = BinaryStringConverter.ConvertStringToValue(number, targetType, false);
                if (convertedNum == DependencyProperty.UnsetValue)
                    return number;

                return convertedNum.ToString();
            }
            else if (number.StartsWith("8#"))
            {
                var convertedNum = OctalStringConverter.ConvertStringToValue(number, targetType);
                if (convertedNum == DependencyProperty.UnsetValue)
                    return number;

                return convertedNum.ToString();
            }
            else if (number.StartsWith("16#"))
            {
                var convertedNum = HexStringConverter.ConvertStringToValue(number, targetType, false);
                if (convertedNum == DependencyProperty.UnsetValue)
                    return number;

                return convertedNum.ToString();
            }
            else
            {
                return number;
            }
        }
    }

    [DebuggerDisplay("Type: {Name}")]
    public class SystemDataType<T> : ISystemDataType
    {
        /// <summary>
        /// Supplied by the caller. It decides what counts as a valid value for this type.
        /// </summary>
        readonly TryParseDelegate<T> _tryParseDelegate;
        protected readonly byte _sizeInBytes;
        readonly List<ISystemDataTypeMember> _members;

        public Type SystemType { get; private set; }

        /// <summary>
        /// Looks up T's public static MinValue and MaxValue. nameof is used only to produce those
        /// two names. For a T that has neither, both bounds become default(T).
        /// </summary>
        public SystemDataType(string keyword, TryParseDelegate<T> tryParseDelegate, byte sizeInBytes, string description = null)
            : this(keyword, tryParseDelegate, sizeInBytes, GetPropertyValue(typeof(T), nameof(Int32.MinValue)),
                   GetPropertyValue(typeof(T), nameof(Int32.MaxValue)), description)
        {
            SystemType = typeof(T);
        }

        /// <summary>
        /// When no description is given, one is built from the name, a blank line, the localized
        /// size line, and the min and max lines. For a value-type T the null checks are always
        /// true, so the min and max lines always appear. For a reference T they appear only when
        /// the bound is not null.
        /// </summary>
        public SystemDataType(string keyword, TryParseDelegate<T> tryParseDelegate, byte sizeInBytes, T minValue, T maxValue, string description = null)
        {
            Name = keyword;
            _sizeInBytes = sizeInBytes;
            _tryParseDelegate = tryParseDelegate;
            MinValue = minValue;
            MaxValue = maxValue;
            SystemType = typeof(T);

            if (description != null)
            {
                Description = description;
            }
            else
            {
                var strSb = new StringBuilder();
                strSb.AppendLine(Name);
                strSb.AppendLine();
                strSb.AppendFormat(Localizable.StrSize_0_, _sizeInBytes);
                if (MinValue != null)
                {
                    strSb.AppendLine();
                    strSb.AppendFormat(Localizable.StrMinValue_0_, MinValue);
                }
                if (MaxValue != null)
                {
                    strSb.AppendLine();
                    strSb.AppendFormat(Localizable.StrMaxValue_0_, MaxValue);
                }
                Description = strSb.ToString();
            }
        }

        /// <summary>
        /// Composite types get size 0. Each dictionary entry becomes a member: Item1 is its type,
        /// Item2 its string length and Item3 its dimensions. With null or empty members, _members
        /// stays null, so Members is null and FindMemberByName returns null.
        /// </summary>
        public SystemDataType(string keyword, TryParseDelegate<T> tryParseDelegate,
            IDictionary<string, Tuple<ISystemDataType, int, string>> members, string description = null)
            : this(keyword, tryParseDelegate, 0, description)
        {
            if (members != null && members.Any())
            {
                _members = new List<ISystemDataTypeMember>();

                foreach (var item in members)
                {
                    _members.Add(new SystemDataTypeMember(item.Key, item.Value.Item1, item.Value.Item2, item.Value.Item3));
                }
            }            
        }

        /// <summary>
        /// Virtual, so a derived type can resolve member type names somewhere other than the global
        /// registry.
        /// </summary>
        protected virtual ISystemDataType GetMemberTypeByTypeName(string name)
        {
            return SystemDataTypes.GetTypeByName(name);
        }

        /// <summary>
        /// Numeric MinValue and MaxValue are public constants, which GetField finds with these
        /// flags. The field-type check keeps the cast from failing when the field has another type.
        /// </summary>
        static T GetPropertyValue(Type t, string propertyName)
        {
            var propInfo = t.GetProperty(propertyName, BindingFlags.Static | BindingFlags.Public);
            if (propInfo != null)
                return (T)propInfo.GetValue(null);

            var fieldInfo = t.GetField(propertyName, BindingFlags.Static | BindingFlags.Public);
            if (fieldInfo != null && fieldInfo.FieldType == typeof(T))
                return (T)fieldInfo.GetValue(null);

            return default(T);
        }

        /// <summary>Minimum value of data type.</summary>
        public virtual T MinValue { get; }

        /// <summary>
        /// The prefix is stripped before parsing. For INT, "INT#-32768" becomes "-32768", which
        /// parses to short.MinValue and so gives true.
        /// </summary>
        public virtual bool IsMin(string value)
        {
            return TryGetValue(GetValueFromConstantExpression(value), out T parsedValue)
                && parsedValue.Equals(MinValue);
        }

        /// <summary>Maximum value of data type.</summary>
        public virtual T MaxValue { get; }

        public virtual bool IsMax(string value)
        {
            return TryGetValue(GetValueFromConstantExpression(value), out T parsedValue)
                && parsedValue.Equals(MaxValue);
        }

        /// <summary>Default value of data type.</summary>
        public virtual T Default { get { return default(T); } }

        /// <summary>
        /// Parses the raw text and does not strip the "NAME#" prefix.
        /// </summary>
        public bool TryGetValue(string value, out T parsedValue)
        {
            return _tryParseDelegate(value, out parsedValue);
        }

        /// <summary>Checks if given value is valid.</summary>
        public virtual bool IsValueValid(string value)
        {
            // Parses the raw text, so "UINT#5" fails here but passes IsExpressionValid.
            return _tryParseDelegate(value, out T parsedValue);
        }

        /// <summary>Checks if given expression is valid (contains valid conversions)</summary>
        public virtual bool IsExpressionValid(string value)
        {
            return IsValueValid(GetValueFromConstantExpression(value));
        }

        /// <summary>Returns true if values string representation is considered equal.</summary>
        public virtual bool AreEqual(string value1, string value2)
        {
            // A blank first value equals only a blank second value. When both fail to parse they
            // count as equal, and when only one parses they differ. Parsed values are compared
            // with Equals on T.
            if (string.IsNullOrWhiteSpace(value1))
                return string.IsNullOrWhiteSpace(value2);

            var res1 = TryGetValue(value1, out T parsedValue1);
            var res2 = TryGetValue(value2, out T parsedValue2);
            if (res1 && res2)
                return parsedValue1.Equals(parsedValue2);
            else if (!res1 && !res2)
                return true;
            else
                return false;
        }

        // Remove prefix TYPE# in sgien of assignment. "BOOL#0" will get "0"."UINT#123.45" will get "123.45"
        public virtual string GetValueFromConstantExpression(string value)
        {
            // The prefix match ignores case. For DINT, "dint#42" gives "42", "DINT#" alone gives
            // an empty string, and "42" is returned unchanged.
            if (string.IsNullOrWhiteSpace(value)) return value;

            var prx = $"{Name}#";
            if (value.StartsWith(prx, StringComparison.InvariantCultureIgnoreCase))
            {
                if (prx.Length < value.Length)
                    return value.Substring(prx.Length);
                else
                    return string.Empty;
            }

            return value;
        }

        // exp1 and exp2 are string representation of constant.
        public virtual bool AreConstantExpressionsEqual(string exp1, string exp2)
        {
            // Same blank-value rule as AreEqual, applied before each side has its prefix stripped.
            if (string.IsNullOrWhiteSpace(exp1))
                return string.IsNullOrWhiteSpace(exp2);

            var value1 = GetValueFromConstantExpression(exp1);
            var value2 = GetValueFromConstantExpression(exp2);
            return AreEqual(value1, value2);
        }

        /// <summary>Size of data type in bits.</summary>
        public ushort SizeInBits
        {
            // Example: LREAL with 8 bytes gives 64. A composite built with size 0 reports 0.
            get { return (ushort)(_sizeInBytes * 8); }
        }

        /// <summary>Type name.</summary>
        public string Name { get; }

        /// <summary>Detailed help about this type.</summary>
        public string Description { get; }

        public ISystemDataTypeMember FindMemberByName(string name)
        {
            // Member names are compared without regard to case.
            return _members?.Find(item => string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public virtual bool IsMatchType(string typeName)
        {
            return string.Equals(Name, typeName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Virtual; this implementation ignores both of its arguments.
        /// </summary>
        public virtual string SizeFromTypeExpression(string expressoin, bool defaultValue = true)
        {
            return "0";
        }

        public IEnumerable<ISystemDataTypeMember> Members { get { return _members; } }
    }

    /// <summary>
    /// An immutable record that stores the constructor arguments exactly as given.
    /// </summary>
    public class SystemDataTypeMember : ISystemDataTypeMember
    {
        public SystemDataTypeMember(string name, ISystemDataType memberType, int stringLen, string dimensions)
        {
            Name = name;
            MemberType = memberType;
            StringLength = stringLen;
            Dimensions = dimensions;
        }

        public string Name { get; }

        public ISystemDataType MemberType { get; }

        public int StringLength { get; }

        public string Dimensions { get; }
    }
}
