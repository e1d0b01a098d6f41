/*
 * Represents one value of an enumeration: a name, a comment and an integer Value, mapped to and
 * from enumValue_t. Value raises change notification only on an actual change. It has no child
 * members, and a search by name in it finds nothing.
 */
using System.Collections;
using System.Linq;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary.Global
{
  public class DataTypeEnumMember : DataTypeMember
  {

    #region Fields
    private int _value;
    #endregion


    #region Properties

    public int Value
    {
      get
      {
        return _value;
      }
      set
      {
        if (_value != value)
        {
          _value = value;
          NotifyPropertyChanged("Value");
        }
      }
    }

    /// <summary>
    /// Counts the enum members of the owning type, so with three members each may be deleted and
    /// with two none may.
    /// </summary>
    public override bool IsDeleteEnabled
    {
      get
      {
        // need 2 members at least
        return (from member in this.DataType.Members.OfType<DataTypeEnumMember>() select member).Count() > 2;
      }
    }

    public override bool HasMembers
    {
      get
      {
        return false;
      }
    }

    public override IEnumerable Members
    {
      get
      {
        return null;
      }
    }

    #endregion

    public DataTypeEnumMember(DataType dataType)
      : base(dataType)
    {
    }

    #region Methods
    /// <summary>
    /// Returns null when the schema item is not an enumValue_t.
    /// </summary>
    public static DataTypeEnumMember FromGlobalData(DataType parent, baseMember_t baseEnumValue)
    {
      enumValue_t enumValue = baseEnumValue  as enumValue_t;
      if (enumValue != null)
      {
        return new DataTypeEnumMember(parent)
        {
          Name = enumValue.name,
          Comment = enumValue.comment,
          Value = enumValue.value
        };
      }
      return null;
    }

    public override baseMember_t ToGlobalData()
    {
      enumValue_t enumValue = new enumValue_t();
      enumValue.name = this.Name;
      enumValue.comment = this.Comment;
      enumValue.value = this.Value;
      return enumValue;
    }

    public override DataTypeMember FindMemberByName(string name)
    {
      return null;
    }

    /// <summary>
    /// Called by the owning enum after its member count changes, since IsDeleteEnabled is computed
    /// and never raised on its own.
    /// </summary>
    public void NotifyIsDeleteEnabled()
    {
      this.NotifyPropertyChanged("IsDeleteEnabled");
    }
    #endregion
  }
}
