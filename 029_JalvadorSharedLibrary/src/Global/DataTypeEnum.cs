/*
 * Models an enumerated data type whose members are DataTypeEnumMember objects, and converts it to
 * and from the enumerated_t schema definition. Adding or removing an enum member goes through the
 * base class core helpers. After that, every member re-raises IsDeleteEnabled, because that flag
 * depends on how many members exist. A new member's Value is the number of enum members already
 * present, so values follow insertion order. The type reports no dependencies, no supported types
 * and a fixed Size of 8.
 */
using System.Collections.Generic;
using System.Linq;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary.Global
{
  public class DataTypeEnum : DataTypeWithMembers<DataTypeEnumMember>
  {
    #region Constructors    

    public DataTypeEnum(GlobalDataManager manager)
      : base(manager)
    {

    }

    #endregion

    public override IEnumerable<string> SupportedTypes
    {
      get
      {
        // Returns null, so a structure member typed with this enum also gets null from its
        // SupportedTypes.
        return null;
      }
    }

    public override int Size
    {
      get
      {
        return 8;
      }
    }

    /// <summary>
    /// Each member computes IsDeleteEnabled from the member count and has no setter for it, so the
    /// owner must raise it for all members after every count change.
    /// </summary>
    private void NotifyIsDeleteEnabled()
    {
      foreach (DataTypeEnumMember child in this.Members)
      {
        child.NotifyIsDeleteEnabled();
      }
    }

    #region Methods

    /// <summary>
    /// Enums reference no other types, so they add nothing to a dependency count, and DependsOn
    /// below returns false; a structure member typed with an enum is therefore never treated as
    /// circular.
    /// </summary>
    public override int CalculateDependencyCount(Stack<DataType> dependencyStack)
    {
      return 0;
    }
    public override type_t ToGlobalData()
    {
      type_t type = new type_t();
      type.Definition = new enumerated_t()
      {
        name = this.Name,
        id = this.Id,
        comment = this.Comment,
        values = TypeMembers.Select(member => member.ToGlobalData() as enumValue_t).ToArray()
      };
      return type;
    }

    public override void FromGlobalData(type_t type)
    {
      enumerated_t enumData = type.Definition as enumerated_t;
      if (enumData != null)
      {
        Name = enumData.name;
        Id = enumData.id;
        Comment = enumData.comment;
         
        foreach (enumValue_t value in enumData.values)
        {
          // AddMember overwrites each member's Value with the running count, so members loaded
          // here end up with Values 0, 1, 2 in file order.
          AddMember(DataTypeEnumMember.FromGlobalData(this, value), -1);
        }
      }
    }

    public override void AddMember(DataTypeMember newMember, int index)
    {
      DataTypeEnumMember enumMember = newMember as DataTypeEnumMember;
      // Value is the count before insertion, whatever the index: inserting at index 0 into a
      // three-member enum still gives Value 3.
      if (enumMember != null)
      {
        // add at end
        enumMember.Value = (from member in this.Members.OfType<DataTypeEnumMember>() select member).Count();
        this.AddMemberCore(enumMember, index);
        this.NotifyIsDeleteEnabled();
      }
    }

    public override DataTypeMember AddMember(string name, int index = -1)
    {
      DataTypeEnumMember enumMember = new DataTypeEnumMember(this)
      {
        Name = name,
        // add at end
        Value = (from member in this.Members.OfType<DataTypeEnumMember>() select member).Count()
      };
      this.AddMemberCore(enumMember, index);
      this.NotifyIsDeleteEnabled();
      return enumMember;
    }

    /// <summary>
    /// The member is detached here first, which re-notifies this enum. It is then added through the
    /// target's AddMember, and only afterwards pointed at the new type.
    /// </summary>
    public override void MoveMember(DataType newDataType, DataTypeMember memberToMove, int index)
    {
      DataTypeEnumMember enumMember = memberToMove as DataTypeEnumMember;
      if (enumMember != null)
      {
        this.RemoveMember(enumMember);
        newDataType.AddMember(enumMember, index);
        enumMember.DataType = newDataType;
      }
    }
    public override void RemoveMember(DataTypeMember memberToRemove)
    {
      DataTypeEnumMember enumMember = memberToRemove as DataTypeEnumMember;
      if (enumMember != null)
      {
        this.RemoveMemberCore(enumMember);
        this.NotifyIsDeleteEnabled();
      }
    }

    public override bool DependsOn(DataType other)
    {
      return false;
    }

    public override int IndexOfMember(DataTypeMember member)
    {
      DataTypeEnumMember enumMember = member as DataTypeEnumMember;
      if (enumMember != null)
      {
        return this.IndexOfMemberCore(enumMember);
      }
      return -1;
    }

    /// <summary>
    /// With exclusion, names compare case-insensitively and the given item is skipped; without it,
    /// the comparison is case-sensitive.
    /// </summary>
    public override bool HasMemberWithSameName(string memberName, IGlobalItem globalItem, bool exludeGlobalItem)
    {
      if (exludeGlobalItem)
      {
        return this.TypeMembers.Except(new[] { globalItem }).Any(m => string.Compare(m.Name, memberName, true) == 0); 
      }
      else
      {
        return this.Members != null && this.TypeMembers.Any(m => m.Name == memberName);
      }
    }


    /// <summary>
    /// Uses the same more-than-two threshold as each member's IsDeleteEnabled.
    /// </summary>
    public bool HasMoreThanTwoMembers()
    {
      return this.TypeMembers.Count() > 2;
    }
    #endregion
  }
  

}
