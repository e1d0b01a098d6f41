/*
 * Represents one member of a structure type and builds beneath it a tree of child members. When
 * Dimensions is set there is one child per array element; otherwise there is one per member of the
 * type that Type resolves to. Setting Type resolves a TypeDefinition through the manager's type
 * completion list, and a new TypeDefinition or new Dimensions clears InitialValue and rebuilds the
 * children. Initial values travel both ways: text set on a root member is parsed and pushed down
 * to its children. An InitialValue change on any child climbs parent by parent to the root, which
 * regenerates its text from the whole tree.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary.Global
{
  public class DataTypeStructureMember : DataTypeMember, IHasTypeDefinition
  {
    #region Fields

    /// <summary>
    /// Null for a top-level member; set only by the two-argument constructor, which is used for
    /// generated array elements and type members.
    /// </summary>
    private DataTypeStructureMember _parent;
    private string _type;
    private TypeDefinition _typeDefinition;
    private string _dimensions;
    private string _initialValue;
    #endregion

    #region Properties

    public DataTypeStructureMember Parent
    {
      get
      {
        return _parent;
      }
    }
    /// <summary>
    /// UpdateTypeDefinition runs before the Type notification, so a changed definition may already
    /// have cleared InitialValue and rebuilt the children.
    /// </summary>
    public string Type
    {
      get
      {
        return _type;
      }
      set
      {
        if (_type != value)
        {
          _type = value;
          this.UpdateTypeDefinition();
          this.NotifyPropertyChanged("Type");
        }
      }
    }

    /// <summary>
    /// Held as text but exported with uint.Parse, so it must contain an unsigned integer when
    /// ToGlobalData runs.
    /// </summary>
    public string StringLength
    {
      get
      {
        return _stringLength;
      }
      set
      {
        if (_stringLength != value)
        {
          _stringLength = value;
          this.NotifyPropertyChanged("StringLength");
        }
      }
    }

    public TypeDefinition TypeDefinition
    {
      get
      {
        return _typeDefinition;
      }
      // InitialValue is cleared before the rebuild, so the new children start with no values.
      private set
      {
        if (_typeDefinition != value)
        {
          _typeDefinition = value;
          NotifyPropertyChanged("TypeDefinition");
          this.InitialValue = null;
          this.ReinitializeMembers();
        }
      }
    }

    public bool CanChangeType
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Comma-separated sizes such as "2,3"; changing them resets the initial value and rebuilds the
    /// element tree.
    /// </summary>
    public string Dimensions
    {
      get
      {
        return _dimensions;
      }
      set
      {
        if (_dimensions != value)
        {
          _dimensions = value;
          this.InitialValue = null;
          this.ReinitializeMembers();
          this.NotifyPropertyChanged("Dimensions");
        }
      }
    }


    public bool CanChangeDimensions
    {
      get
      {
        return true;
      }
    }
    /// <summary>
    /// A root member parses the new text into its children; a child instead reports upward, letting
    /// the root regenerate its full text.
    /// </summary>
    public string InitialValue { get => _initialValue; set {
        if (_initialValue != value)
        {
          _initialValue = value;
          NotifyPropertyChanged("InitialValue");
          if (_parent == null)
          {
            SetInitialValue(_initialValue);
          }
          else
          {
            this.NotifyInitialValueChanged();
          }
        } 
      } 
    }
    #endregion

    private string _stringLength = "250";

    private System.Collections.ObjectModel.ObservableCollection<DataTypeStructureMember> _members = new System.Collections.ObjectModel.ObservableCollection<DataTypeStructureMember>();

    #region Constructors    

    public DataTypeStructureMember(DataType dataType)
      : base(dataType)
    {

    }

    public DataTypeStructureMember(DataType dataType, DataTypeStructureMember parent)
      : base(dataType)
    {
      _parent = parent;
    }

    #endregion

    public override bool HasMembers
    {
      get
      {
        return _members != null && _members.Any();
      }
    }

    public override System.Collections.IEnumerable Members
    {
      get
      {
        return _members;
      }
    }

    #region Methods

    /// <summary>
    /// Searches depth-first and case-insensitively: each child's own name is checked before its
    /// descendants, and the first match wins.
    /// </summary>
    public override DataTypeMember FindMemberByName(string name)
    {
      if (this.HasMembers)
      {
        foreach (var member in _members)
        {
          if (string.Equals(member.Name, name, System.StringComparison.OrdinalIgnoreCase))
          {
            return member;
          }
          var foundMember = member.FindMemberByName(name);
          if (foundMember != null)
          {
            return foundMember;
          }
        }
      }
      return null;
    }

    public IEnumerable<string> SupportedTypes
    {
      get
      {
        return this.DataType?.SupportedTypes;
      }
    }

    /// <summary>
    /// Returns null when the item is not a baseVariable_t, when it names its own parent type, or
    /// when the named type depends on the parent, since any of these would make the tree recursive.
    /// Type is set before Dimensions so the element rebuild knows the element type. InitialValue
    /// comes last because both of those setters clear it.
    /// </summary>
    public static DataTypeStructureMember FromGlobalData(DataType parent, baseMember_t baseVariable)
    {
      var structureMember = baseVariable as baseVariable_t;
      if (structureMember != null)
      {
        if (structureMember.type != parent.Name)
        {
          var att = parent.Manager.Types.FirstOrDefault(type => DataType.CompareDataTypeName(type.Name, structureMember.type));
          if (att != null && att.DependsOn(parent))
          {
            // this would be a circular dependency
            return null;
          }

          DataTypeStructureMember member = new DataTypeStructureMember(parent);
          member.Name = structureMember.name;
          member.Type = structureMember.type;
          member.StringLength = structureMember.string_length.ToString();
          member.Dimensions = structureMember.dimensions;
          member.Comment = structureMember.comment;
          if (!string.IsNullOrEmpty(structureMember.initvalue))
          {
            member.InitialValue = structureMember.initvalue;
          }

          return member;
        }
      }

      return null;
    }

    public override baseMember_t ToGlobalData()
    {
      baseVariable_t member = new baseVariable_t();
      member.name = this.Name;
      member.type = this.Type;
      member.string_length = uint.Parse(this.StringLength);
      member.dimensions = this.Dimensions;
      member.initvalue = this.InitialValue;
      member.comment = this.Comment;
      return member;
    }

    /// <summary>
    /// Old children are unsubscribed first so they can no longer report upward. Without Dimensions,
    /// the children mirror the resolved DataType, or failing that the system type; with Dimensions,
    /// they are array elements. The current text is then parsed again into the new children.
    /// </summary>
    public void ReinitializeMembers()
    {
      foreach (var m in _members)
        m.PropertyChanged -= OnMemberPropertyChanged;

      _members.Clear();

      if (string.IsNullOrEmpty(Dimensions))
      {
        var t = this.TypeDefinition?.DataType;
        if (t == null)
        {
          var std = this.TypeDefinition?.SystemDataType;
          if (std == null)
          {
            return;
          }
          this.TraverseType(std, true);
        }
        else
        {
          this.TraverseType(t, true);
        }
      }
      else
      {
        // Sizes that do not parse are dropped, so "3,x" builds one dimension of 3, and text with
        // no numbers builds no children.
        var arrayDims = this.GetArrayDimensions(Dimensions).ToList();
        if (arrayDims.Any())
          TraverseArray(new List<int>(), arrayDims, true, Name, Type);
      }
      this.SetInitialValue(_initialValue);
    }

    /// <summary>
    /// Only InitialValue changes are passed up the tree.
    /// </summary>
    private void OnMemberPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "InitialValue")
      {
        NotifyInitialValueChanged();
      }
    }

    /// <summary>
    /// The TypeDefinition setter rebuilds only when the resolved definition differs from the
    /// current one.
    /// </summary>
    public void UpdateTypeDefinition()
    {
      GlobalDataManager.ITypeCompletionList typeCompletionList = this.Manager.GetTypeCompletionList();
      this.TypeDefinition = typeCompletionList.GetTypeDefinition(_type);
    }

    /// <summary>
    /// Creates remainingDimensions[0] elements (the caller has already checked that the list is not
    /// empty) and recurses into each element for the inner sizes. Sizes 2,3 therefore give two
    /// intermediate elements with three leaves each, and a size of 0 creates nothing.
    /// </summary>
    private bool TraverseArray(IList<int> fixedIndeces, IList<int> remainingDimensions, bool sortByChildName, string name, string type)
    {
      bool invalidType = false;
      List<int> innerDims = remainingDimensions.Any() ? remainingDimensions.Skip(1).ToList() : new List<int>();
      for (int i = 0; i < remainingDimensions[0]; i++)
      {
        List<int> currentFixedIndeces = fixedIndeces.ToList();
        currentFixedIndeces.Add(i);
        DataTypeStructureMember member = InitializeArrayElement(currentFixedIndeces, innerDims, name, type);
        if (innerDims.Any())
        {
          invalidType = member.TraverseArray(currentFixedIndeces, innerDims, sortByChildName, name, type) || invalidType;
        }
        else if (this.TypeDefinition?.DataType == null || this.TypeDefinition.IsSimpleType)
        {
          invalidType = false;
        }
        else
        {
          invalidType = true;
        }
      }
      return invalidType;
    }

    /// <summary>
    /// Only leaves, which have no sizes left, receive the element type, and that builds each leaf's
    /// own members; intermediate elements stay untyped. The child is subscribed so its InitialValue
    /// changes reach this node.
    /// </summary>
    private DataTypeStructureMember InitializeArrayElement(IList<int> fixedIndeces, IEnumerable<int> remainingDimensions, string name, string type)
    {
      DataTypeStructureMember member = new DataTypeStructureMember(this.DataType, this);
      member.Name = this.FormatArrayElementName(fixedIndeces, remainingDimensions, name);
      if (!remainingDimensions.Any())
      {
        member.Type = type;
      }

      member.HasParent = member._parent != null;
      _members.Add(member);
      member.PropertyChanged += OnMemberPropertyChanged;
      return member;
    }

    /// <summary>
    /// Builds the name from the base name, the fixed indices and each remaining size shown as a
    /// range from 0 to size-1. With base x, fixed index 1 and one remaining size of 3, the name
    /// reads x[1,0-2].
    /// </summary>
    private string FormatArrayElementName(IList<int> fixedIndeces, IEnumerable<int> remainingDimensions, string baseName)
    {
      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      sb.Append(string.Format("{0}[", baseName));
      sb.Append(fixedIndeces.Format(","));
      if (fixedIndeces.Any() && remainingDimensions.Any())
      {
        sb.Append(",");
      }
      sb.Append(remainingDimensions.Format<int>(",", i => string.Format("0-{0}", i - 1)));
      sb.Append("]");
      return sb.ToString();
    }

    /// <summary>
    /// Skipped when the type depends on the owning type, which stops endless nesting. Bit-field
    /// children are named by name or bit number, and enum children by name only. Structure children
    /// copy Type, StringLength and Dimensions, whose setters make each child build its own subtree.
    /// </summary>
    private void TraverseType(DataType type, bool sortByChildName)
    {
      if (type.DependsOn(this.DataType))
      {
        return;
      }

      if (type.HasMembers)
      {
          foreach (var m in type.Members)
          {
            DataTypeStructureMember member = new DataTypeStructureMember(this.DataType, this);
            member.HasParent = member._parent != null;

            DataTypeBitFieldMember bitField = m as DataTypeBitFieldMember;
            if (bitField != null)
            {
              member.Name = string.IsNullOrEmpty(bitField.Name) ? bitField.Bit.ToString() : bitField.Name;
            }
            else
            {
              DataTypeEnumMember enumMember = m as DataTypeEnumMember;
              if (enumMember != null)
              {
                member.Name = enumMember.Name;
              }
              else
              {
                DataTypeStructureMember structMember = m as DataTypeStructureMember;
                member.Name = structMember.Name;
                member.Type = structMember.Type;
                member.StringLength = structMember.StringLength;
                member.Dimensions = structMember.Dimensions;
              }
            }
            _members.Add(member);
            member.PropertyChanged += OnMemberPropertyChanged;
          }
      }
    }

    /// <summary>
    /// Only members with a MemberType become children; a string length of zero or less becomes an
    /// empty string.
    /// </summary>
    private void TraverseType(ISystemDataType type, bool sortByChildName)
    {
      if (type.Members != null && type.Members.Any())
      {
        foreach (var m in type.Members)
        {
          if (m.MemberType != null)
          {
            DataTypeStructureMember member = new DataTypeStructureMember(this.DataType, this);
            member.HasParent = member._parent != null;

            member.Name = m.Name;
            member.Type = m.MemberType?.Name;
            member.StringLength = m.StringLength > 0 ? m.StringLength.ToString() : string.Empty;
            member.Dimensions = m.Dimensions;

            _members.Add(member);
            member.PropertyChanged += OnMemberPropertyChanged;
          }
        }
      }
    }

    /// <summary>
    /// Splits on commas and keeps only the parts that parse as integers after trimming: " 2, 3 "
    /// gives 2 and 3.
    /// </summary>
    private IEnumerable<int> GetArrayDimensions(string arrayDims)
    {
      var arrayDimensions = arrayDims.Split(',');
      List<int> intArrayDims = new List<int>();
      foreach (var dim in arrayDimensions)
      {
        int val = 0;
        if (int.TryParse(dim.Trim(), out val))
        {
          intArrayDims.Add(val);
        }
      }
      return intArrayDims;
    }

    /// <summary>
    /// Empty text is just stored. Any other text must carry one outer pair of brackets, which is
    /// cut off before parsing, so it needs at least two characters.
    /// </summary>
    private void SetInitialValue(string initialValue)
    {
      if (string.IsNullOrEmpty(initialValue))
      {
        _initialValue = initialValue;
        return;
      }

      // A simple or unresolved type without Dimensions keeps its text as it is. With Dimensions,
      // whitespace is removed and the comma-separated values go to the leaves in order, so "[1, 2,
      // 3]" gives 1, 2 and 3.
      if (this.TypeDefinition?.IsSimpleType ?? true)
      {
        if (string.IsNullOrEmpty(Dimensions))
        {
          _initialValue = initialValue;
        }
        else
        {
          var initValuesArray = System.Text.RegularExpressions.Regex.Replace(initialValue.Substring(1, initialValue.Length-2), @"\s*", string.Empty).Split(',');
          var dims = GetArrayDimensions(Dimensions);
          SetInnerMemberInitialValues(this, initValuesArray.ToList(), dims.Count());
        }
      }
      else
      {
        // Structure or array-of-structure text: the outer brackets and all whitespace are removed,
        // and the loop below splits the rest into items and name/value pairs.
        string initValue = System.Text.RegularExpressions.Regex.Replace(initialValue.Substring(1, initialValue.Length-2), @"\s*", string.Empty);
        Dictionary<string, string> initValDict = new Dictionary<string, string>();
        List<string> initValList = new List<string>();
        string current = string.Empty;
        Stack<char> levelStack = new Stack<char>();
        bool arrayValue = false;
        bool isInitValue = false;

        // Runs one step past the end so the last item is flushed. At nesting level zero a comma
        // ends an item. Once a bracket opens, the item ends at the next character after nesting
        // returns to zero, and that character is consumed. For "a:=1,b:=(c:=2)" this maps a to 1
        // and b to (c:=2).
        for (int i = 0; i <= initValue.Length; i++)
        {
          if (i == initValue.Length || (arrayValue && !levelStack.Any()) || ((!arrayValue && initValue[i] == ',')))
          {
            //add the member
            if (!string.IsNullOrEmpty(Dimensions))
            {
              // Only arrays collect whole items; a plain structure uses just the name/value
              // dictionary.
              initValList.Add(current);
            }
            current = string.Empty;
            arrayValue = false;
            isInitValue = false;
          }
          else
          {
            if (initValue[i] == '[' || initValue[i] == '(')
            {
              arrayValue = true;
              levelStack.Push(initValue[i]);
            }
            else if (initValue[i] == ']' || initValue[i] == ')')
            {
              levelStack.Pop();
            }

            if (isInitValue)
            {
              initValDict[current] += initValue[i];
            }
            // A := at level zero ends the name: the text so far becomes a key, i skips the '=',
            // and the following characters form its value. Pairs at deeper levels stay inside the
            // value text for the child to parse.
            if (i + 1 < initValue.Length - 1 && !levelStack.Any() && initValue[i] == ':' && initValue[i+1] == '=')
            {
              initValDict.Add(current, string.Empty);
              i++;
              isInitValue = true;
            }
            if (!isInitValue)
            {
              current += initValue[i];
            }
          }
        }

        // set initialValue of members
        if (string.IsNullOrEmpty(Dimensions))
        {
          // Keys are matched to children by exact name; keys with no matching child are ignored.
          foreach (var memberInitialValue in initValDict)
          {
            var member = _members.FirstOrDefault(x => x.Name == memberInitialValue.Key);
            if (member != null)
            {
              member.SetInitialValue(memberInitialValue.Value);
            }
          }
        }
        else
        {
          // Each item, such as (a:=1), is handed to one leaf element in tree order.
          var dims = GetArrayDimensions(Dimensions);
          SetInnerMemberInitialValues(this, initValList, dims.Count());
        }
      }
    }

    /// <summary>
    /// Walks dimensionCount levels down and gives each leaf the front item of the shared list,
    /// removing it from the list. When the list runs out, the remaining leaves are left unchanged,
    /// and surplus items are ignored.
    /// </summary>
    private void SetInnerMemberInitialValues(DataTypeStructureMember child, List<string> membersInitialValue, int dimensionCount)
    {
      if (!membersInitialValue.Any())
      {
        return;
      }
      if (dimensionCount == 0)
      {
        child.SetInitialValue(membersInitialValue[0]);
        membersInitialValue.RemoveAt(0);
      }
      else
      {
        foreach (var cmem in child._members)
        {
          SetInnerMemberInitialValues(cmem, membersInitialValue, dimensionCount - 1);

        }
      }
    }

    /// <summary>
    /// The inverse of SetInitialValue: it rebuilds this member's text from its children and caches
    /// it in _initialValue. A simple member without Dimensions returns its stored text.
    /// </summary>
    private string GetInitialValue()
    {
      if ((this.TypeDefinition?.IsSimpleType ?? true) && string.IsNullOrEmpty(Dimensions))
      {
        return _initialValue;
      }

      System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();

      if (_members != null && _members.Any())
      {
        if (string.IsNullOrEmpty(Dimensions))
        {
          // Children with empty values are left out. For a root with a=1 and a structure child b
          // holding c=2, b yields (c := 2) and the root yields (a := 1, b := (c := 2)).
          var memValue = _members.ToDictionary(x => x.Name, y => y.GetInitialValue()).Where(x => !string.IsNullOrEmpty(x.Value));
          if (memValue.Any())
          {
            int count = 0;
            // A child of a non-array structure wraps its list of pairs in brackets once. The root
            // wraps the whole list once, below the loop.
            bool wrap = _parent?.TypeDefinition != null && string.IsNullOrEmpty(_parent.Dimensions);
            if (wrap)
              strBuilder.Append("(");
            foreach (var kv in memValue)
            {
              strBuilder.Append(kv.Key);
              strBuilder.Append(" := ");
              strBuilder.Append(kv.Value);
              if (_members.Count > 1 && count != memValue.Count() - 1)
                strBuilder.Append(", ");
              count++;
            }
            if (wrap)
              strBuilder.Append(")");
          }
          _initialValue = _parent == null && memValue.Any() ? "(" + strBuilder.ToString() + ")" : strBuilder.ToString();
        }
        else
        {
          var dims = GetArrayDimensions(Dimensions);
          var memValues = GetInnerMemberInitialValues(this, dims.Count());
          // Leaf values arrive in tree order. Trailing empties are trimmed but inner ones stay, so
          // 1, empty, 3, empty gives [1, , 3].
          if (memValues.Any(x => !string.IsNullOrEmpty(x)))
          {
            int last = 0;
            for (int i = memValues.Count -1 ; i >= 0; i--)
            {
              if (!string.IsNullOrEmpty(memValues[i]))
              {
                last = i;
                break;
              }
            }
            string totalValue = string.Join(", ", memValues.Take(last + 1).ToArray());
            strBuilder.Append("[" + totalValue + "]");
          }
          _initialValue = strBuilder.ToString();
        }
      }
      // Empty text is normalised to null.
      _initialValue = _initialValue == string.Empty ? null : _initialValue;
      return _initialValue;
    }

    /// <summary>
    /// Collects leaf values dimensionCount levels down, in tree order. A structure leaf's non-empty
    /// text is wrapped in parentheses so that SetInitialValue can split it again.
    /// </summary>
    private List<string> GetInnerMemberInitialValues(DataTypeStructureMember member, int dimensionCount)
    {
      List<string> values = new List<string>();
      if (dimensionCount == 0)
      {
        string val = member.GetInitialValue();
        if (member.TypeDefinition?.IsSimpleType ?? true)
        {
          values.Add(val);
        }
        else
        {
          values.Add(string.IsNullOrEmpty(val) ? string.Empty : "(" + val + ")");
        }
      }
      else
      {
        foreach (var m in member._members)
        {
          values.AddRange(GetInnerMemberInitialValues(m, dimensionCount - 1));
        }
      }
      return values;
    }
    #endregion
    /// <summary>
    /// Raises the event only, without regenerating text or reaching the root.
    /// </summary>
    public void NotifyOnlyInitialValueChanged()
    {
        NotifyPropertyChanged("InitialValue");
    }

    /// <summary>
    /// Climbs to the root. Only the root regenerates its text, recomputing the cached text of the
    /// descendants it visits, and raises InitialValue.
    /// </summary>
    public void NotifyInitialValueChanged()
    {
      if (_parent != null)
      {
        _parent.NotifyInitialValueChanged();
      }
      else
      {
        _initialValue = GetInitialValue();

        this.NotifyPropertyChanged("InitialValue");

      }
    }
  }
}
