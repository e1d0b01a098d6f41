/*
 * Represents one bit of a bit field: a name, a comment and a bit index, where the setters raise
 * change notifications only when the value actually changes. It converts to and from the XSD bit_t
 * element and has no child members of its own.
 */
namespace Jalvador.SharedLibrary.Global
{
    using System.Collections;
    using System.Diagnostics;
    using XSD = Jalvador.SharedLibrary.XSD;

    /// <summary>
    /// Type to describe, visualize and edit BitField member
    /// </summary>
    [DebuggerDisplay("BitFieldMember: Name = {Name}, Bit = {Bit}")]
    public class DataTypeBitFieldMember : DataTypeMember
    {
        private int _bit;
        /// <summary>
        /// Starts as an empty string rather than null, so an unnamed bit counts as having no name
        /// when the bit field filters bits for export.
        /// </summary>
        private string _name = string.Empty;
        #region public properties
        public override string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }
        public int Bit
        {
            get
            {
                return _bit;
            }
            set
            {
                if (_bit != value)
                {
                    _bit = value;
                    NotifyPropertyChanged("Bit");
                }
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
        public DataTypeBitFieldMember(DataType dataType) : base(dataType)
        {

        }
        #region public methods
        /// <summary>
        /// Returns null for any base member that is not a bit_t; DataTypeBitField.AddMember then
        /// ignores it, because its type test fails on null.
        /// </summary>
        public static DataTypeBitFieldMember FromGlobalData(DataType parent, XSD.baseMember_t baseBit)
        {
            if (baseBit is XSD.bit_t bit)
            {
                return new DataTypeBitFieldMember(parent)
                {
                    Name = bit.name,
                    Comment = bit.comment,
                    Bit = bit.bit,
                };
            }
            return null;
        }

        public override XSD.baseMember_t ToGlobalData()
        {
            return new XSD.bit_t()
            {
                name = Name,
                comment = Comment,
                bit = Bit,
            };
        }
        public override DataTypeMember FindMemberByName(string name)
        {
            return null;
        }
        #endregion
    }
}
