/*
 * Resolves type names to TypeDefinition objects, which the editors use for validation, min/max
 * checks and initial-value suggestions. Built-in system types are put into a cached dictionary on
 * first use. Project types from GlobalDataManager are handled by kind: bitfields borrow their base
 * type's template and validation, enums get member-name suggestions, and anything else falls back
 * to the system table. TypeDefinition keeps its suggestion list in step with a project enum or
 * bitfield by listening to member additions, removals and renames.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.SharedLibrary
{
  public class TypeCompletionList : GlobalDataManager.ITypeCompletionList
  {
    public TypeCompletionList(GlobalDataManager globalDataManager)
    {
      _globalDataManager = globalDataManager;
    }
    private GlobalDataManager _globalDataManager;


    private const string BoolTemplateName = "BoolTemplate";
    private const string StringTemplateName = "StringTemplate";
    private const string EnumTemplateName = "EnumTemplate";
    private const string NumberTemplateName = "NumberTemplate";
    private const string TimeTemplateName = "TimeTemplate";

    /// <summary>
    /// Null until SystemTypes is first read; afterwards the same dictionary is reused, keyed by
    /// each system type's Name.
    /// </summary>
    private Dictionary<string, TypeDefinition> _systemTypes;
    private Dictionary<string, TypeDefinition> SystemTypes
    {
      get
      {
        if (_systemTypes == null)
        {
          _systemTypes = new Dictionary<string, TypeDefinition>()
          {
            { SystemDataTypes.Boolean.Name, new TypeDefinition(StringTemplateName, SystemDataTypes.Boolean) },
            { SystemDataTypes.String.Name, new TypeDefinition(StringTemplateName, SystemDataTypes.String) },
            { SystemDataTypes.SignedInteger.Name, new TypeDefinition(StringTemplateName, SystemDataTypes.SignedInteger) },
            { SystemDataTypes.UnsignedInteger.Name, new TypeDefinition(StringTemplateName, SystemDataTypes.UnsignedInteger) },
            { SystemDataTypes.SinglePrecisionFloatingPoint.Name, new TypeDefinition(StringTemplateName, SystemDataTypes.SinglePrecisionFloatingPoint) },
            { SystemDataTypes.DoublePrecisionFloatingPoint.Name, new TypeDefinition(StringTemplateName, SystemDataTypes.DoublePrecisionFloatingPoint) },
            { SystemDataTypes.SmallSignedInteger.Name, new TypeDefinition(StringTemplateName, SystemDataTypes.SmallSignedInteger) },
            { SystemDataTypes.SignedInteger32bits.Name, new TypeDefinition(StringTemplateName, SystemDataTypes.SignedInteger32bits) },
            { SystemDataTypes.LongSignedInteger.Name, new TypeDefinition(StringTemplateName, SystemDataTypes.LongSignedInteger) },
            { SystemDataTypes.SmallUnsignedInteger.Name, new TypeDefinition(StringTemplateName, SystemDataTypes.SmallUnsignedInteger) },
            { SystemDataTypes.UnsignedInteger32bits.Name, new TypeDefinition(StringTemplateName, SystemDataTypes.UnsignedInteger32bits) },
            { SystemDataTypes.LongUnsignedInteger.Name, new TypeDefinition(StringTemplateName, SystemDataTypes.LongUnsignedInteger) },
            { SystemDataTypes.TimeOfDay.Name, new TypeDefinition(StringTemplateName, SystemDataTypes.TimeOfDay) },
            { SystemDataTypes.Byte.Name, new TypeDefinition(StringTemplateName, SystemDataTypes.Byte) },
            { SystemDataTypes.Word.Name, new TypeDefinition(StringTemplateName, SystemDataTypes.Word) },
            { SystemDataTypes.LongWord.Name, new TypeDefinition(StringTemplateName, SystemDataTypes.LongWord) },
            { SystemDataTypes.DoubleWord.Name, new TypeDefinition(StringTemplateName, SystemDataTypes.DoubleWord) }
          };

          // Adds the enum and struct system types that are not in the explicit list. ContainsKey
          // guards Add, which would throw on a duplicate key. Other kinds from AllTypes that are
          // not listed above are not added.
          foreach (ISystemDataType systemDataType in SystemDataTypes.AllTypes)
          {
            if (systemDataType is SystemDataTypeEnum)
            {
              if (!_systemTypes.ContainsKey(systemDataType.Name))
              {
                _systemTypes.Add(systemDataType.Name, new TypeDefinition("StringTemplate", systemDataType));
              }
            }
            else if (systemDataType is SystemDataTypeStruct)
            {
              if (!_systemTypes.ContainsKey(systemDataType.Name))
              {
                _systemTypes.Add(systemDataType.Name, new TypeDefinition("StringTemplate", systemDataType));
              }
            }
          }

        }
        return _systemTypes;
      }
    }

    public bool IsSystemType(string typeName)
    {
      // Matching goes through IsForType, and so through each system type's IsMatchType, rather
      // than a key lookup, so the rules of IsMatchType decide which spellings count.
      return SystemTypes.Values.Any(k => k.IsForType(typeName));
    }

    public TypeDefinition GetTypeDefinition(string typeName)
    {
      // Exact, case-sensitive name match against project types; dataType is null when nothing
      // matches.
      DataType dataType = _globalDataManager.Types.FirstOrDefault((type) => type.Name == typeName);
      if (dataType is DataTypeBitField dataTypeBitfield) {
        // The bitfield's base name is resolved against the system table, falling back to the entry
        // keyed "STRING" when no system type matches.
        TypeDefinition baseTypeDefinition = SystemTypes.Values.FirstOrDefault(td => td.IsForType(dataTypeBitfield.Base)) ?? SystemTypes["STRING"];
        // The result reports the bitfield as its DataType but validates values with the base
        // system type.
        return new TypeDefinition(baseTypeDefinition.DataTemplateName, dataTypeBitfield, baseTypeDefinition.SystemDataType);
        
      }
      else if (dataType is DataTypeEnum dataTypeEnum) {
        return new TypeDefinition(StringTemplateName, dataTypeEnum);
      }
      else {
        // System types take precedence over project types. If neither matches, the definition
        // wraps a null DataType, has no system type and rejects any non-empty value in IsValid.
        return SystemTypes.Values.FirstOrDefault(td => td.IsForType(typeName)) ?? new TypeDefinition(dataType);
      }
    }

    public IEnumerable<string> GetTypes(DataType dataType)
    {
      // Union removes duplicate names, and all system names are always offered. With a non-null
      // dataType, project types are left out if they have the same name or depend on it. For
      // example, while editing A, a type B that depends on A is excluded, so A cannot be given B
      // and loop back to itself.
      return SystemTypes.Keys.Union(_globalDataManager.Types.Where((type) => dataType == null || (type.Name != dataType.Name && !type.DependsOn(dataType))).Select(t => t.Name));
    }
  }

  /// <summary>
  /// Describes one type for editing: its data template, how values are validated, and the names
  /// offered as initial values.
  /// </summary>
  public class TypeDefinition
  {
    private readonly ISystemDataType _systemDataType;

    public bool IsSimpleType { get; }

    public string DataTemplateName { get; set; }
    public string MinValue { get; set; }
    public string MaxValue { get; set; }
    public ObservableCollection<string> EnumInitialValueSuggestions { get; }
    public DataType DataType { get; private set; }
    public Type SystemType { get; private set; }

    /// <summary>
    /// Empty input is always accepted; without a system type, any non-empty value is rejected.
    /// </summary>
    public bool IsValid(string value)
    {
      if (string.IsNullOrEmpty(value))
        return true;
      if (_systemDataType != null)
        return _systemDataType.IsValueValid(value);

      return false;
    }

    public bool IsExpressionValid(string value)
    {
      if (string.IsNullOrEmpty(value))
        return true;
      if (_systemDataType != null)
        return _systemDataType.IsExpressionValid(value);

      return false;
    }

    /// <summary>
    /// With no system type, this compares the string with MaxValue, which stays null unless a
    /// caller sets it.
    /// </summary>
    public bool IsMax(string value)
    {
        if(_systemDataType != null) return _systemDataType.IsMax(value);

        return MaxValue == value;
    } 

    public bool IsMin(string value)
    {
        if (_systemDataType != null) return _systemDataType.IsMin(value);

        return MinValue == value;
    }

    /// <summary>
    /// Only the ISystemDataType constructor chains here, so only it starts from IsSimpleType true.
    /// </summary>
    private TypeDefinition(string dataTemplateName)
    {
      IsSimpleType = true;

      DataTemplateName = dataTemplateName;
    }

    public TypeDefinition(string dataTemplateName, ISystemDataType systemDataType) : this(dataTemplateName)
    {
      _systemDataType = systemDataType;

      SystemType = systemDataType.SystemType;

      SystemDataTypeEnum systemDataTypeEnum = systemDataType as SystemDataTypeEnum;
      // For a system enum the suggestions are a one-time snapshot of member names, and the early
      // return skips the struct check.
      if (systemDataTypeEnum != null)
      {
        EnumInitialValueSuggestions = new ObservableCollection<string>();
        EnumInitialValueSuggestions.AddRange(systemDataTypeEnum.Members.Select(m => m.Name));
        return;
      }
      if (systemDataType is SystemDataTypeStruct)
        IsSimpleType = false;
    }

    /// <summary>
    /// Each read builds a new collection, so callers never share or change a single instance.
    /// </summary>
    public ObservableCollection<string> BoolInitialValueSuggestions => new ObservableCollection<string>() { "", "TRUE", "FALSE" };


    public TypeDefinition(string dataTemplateName, DataTypeEnum dataTypeEnum)
    {
      IsSimpleType = true;

      DataTemplateName = dataTemplateName;
      DataType = dataTypeEnum;
      (dataTypeEnum.Members as INotifyCollectionChanged).CollectionChanged += TypeDefinition_CollectionChanged;
      // OfType skips members that are not DataTypeEnumMember, so only those appear as suggestions
      // and get rename handlers below.
      EnumInitialValueSuggestions = dataTypeEnum.Members.OfType<DataTypeEnumMember>().Select(m => m.Name).ToObservableCollection();

      // handle changed in enum members
      foreach (DataTypeEnumMember member in dataTypeEnum.Members.OfType<DataTypeEnumMember>())
      {
        // Each member is hooked so that a rename rebuilds the suggestions; members added later are
        // hooked in TypeDefinition_CollectionChanged.
        member.PropertyChanged += Members_PropertyChanged;
      }
    }

    public TypeDefinition(string dataTemplateName, DataTypeBitField dataTypeBitField, ISystemDataType systemDataType)
    {
      IsSimpleType = true;

      DataTemplateName = dataTemplateName;
      DataType = dataTypeBitField;
      SystemType = systemDataType.SystemType;
      _systemDataType = systemDataType;
      (dataTypeBitField.Members as INotifyCollectionChanged).CollectionChanged += TypeDefinition_CollectionChanged;
      // As for enums, except that the base system type is also kept, so IsValid, IsMin and IsMax
      // work against the bitfield's base.
      EnumInitialValueSuggestions = dataTypeBitField.Members.OfType<DataTypeEnumMember>().Select(m => m.Name).ToObservableCollection();

      // handle changed in enum members
      foreach (DataTypeEnumMember member in dataTypeBitField.Members.OfType<DataTypeEnumMember>())
      {
        member.PropertyChanged += Members_PropertyChanged;
      }

    }

    private void Members_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // The whole list is rebuilt from DataType.Members in member order, because the old name is
      // not known at this point.
      if (e.PropertyName == "Name")
      {
        EnumInitialValueSuggestions.Clear();
        foreach (DataTypeEnumMember member in DataType.Members.OfType<DataTypeEnumMember>())
        {
          EnumInitialValueSuggestions.Add(member.Name);
        }
      }
    }

    /// <summary>
    /// Bare definition: no system type or template, IsSimpleType stays false, and
    /// EnumInitialValueSuggestions stays null.
    /// </summary>
    public TypeDefinition(DataType dataType)
    {
      DataType = dataType;
    }

    /// <summary>
    /// Handles only Add and Remove; a Replace, Move or Reset leaves the suggestions and handlers as
    /// they are.
    /// </summary>
    private void TypeDefinition_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // handle changed in enum members
      if (e.Action == NotifyCollectionChangedAction.Add)
      {
        foreach (object newItem in e.NewItems)
        {
          DataTypeEnumMember enumMember = newItem as DataTypeEnumMember;

          if (enumMember != null)
          {
            enumMember.PropertyChanged += Members_PropertyChanged;

            EnumInitialValueSuggestions.Add(enumMember.Name);
          }
        }
      }

      if (e.Action == NotifyCollectionChangedAction.Remove)
      {
        foreach (object oldItem in e.OldItems)
        {
          var enumMember = oldItem as DataTypeEnumMember;

          if (enumMember != null)
          {
            enumMember.PropertyChanged -= Members_PropertyChanged;
            // Removes the first matching string only, so if two members share a name, one entry
            // remains.
            EnumInitialValueSuggestions.Remove(enumMember.Name);
          }
        }
      }
    }

    public ISystemDataType SystemDataType { get { return _systemDataType; } }

    /// <summary>
    /// A system type's matching rule wins; otherwise a project type's name is compared ordinally,
    /// ignoring case, and a definition with neither never matches.
    /// </summary>
    public bool IsForType(string typeName)
    {
      if (_systemDataType != null)
        return _systemDataType.IsMatchType(typeName);

      if (DataType != null)
        return string.Equals(DataType.Name, typeName, StringComparison.OrdinalIgnoreCase);

      return false;
    }

  }
}
