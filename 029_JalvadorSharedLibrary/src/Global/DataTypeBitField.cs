/*
 * Models a bit field type as one member per bit of a chosen integer base type, such as 16 members
 * for "INT". Setting Base looks up the bit width in a table that is built the first time it is
 * read, then adds or removes members at the end so the count matches. Export keeps only bits that
 * have a custom name or a comment. Import sets Base first, which creates the default members, and
 * then merges the stored bits into them through AddMember.
 */
namespace Jalvador.SharedLibrary.Global
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System;
    using System.Linq;
    using XSD = Jalvador.SharedLibrary.XSD;

    /// <summary>
    /// Type to describe, visualize and edit BitField
    /// </summary>
    [DebuggerDisplay("BitField: Name = {Name}, Base = {Base}")]
    public class DataTypeBitField : DataTypeWithMembers<DataTypeBitFieldMember>
    {
        private string _base;
        /// <summary>
        /// Maps base type name to bit width; stays null until SupportedTypes is first read.
        /// </summary>
        private Dictionary<string, uint> _baseTypesSizes;

        public DataTypeBitField(GlobalDataManager manager) : base(manager)
        {
        }

        #region public properties

        public string Base
        {
            get
            {
                return _base;
            }
            set
            {
                if (_base != value)
                {
                    _base = value;
                    // Unknown base names yield 0 from GetBaseTypeSize.
                    uint balueTypeSize = GetBaseTypeSize(_base);
                    if (TypeMembers.Count() < balueTypeSize)
                    {
                        // Each new member gets Bit equal to its position, e.g. switching from BYTE
                        // to INT appends members with Bit 8 through 15.
                        for (int i = TypeMembers.Count(); i < balueTypeSize; i++)
                            AddMember(new DataTypeBitFieldMember(this) { Bit = i }, -1);
                    }
                    else if (TypeMembers.Count() > balueTypeSize)
                    {
                        // Removal runs from the last index downward so the indices still to be
                        // removed stay valid, e.g. INT to BYTE removes indices 15 down to 8.
                        for (int i = TypeMembers.Count() - 1; i > (balueTypeSize - 1); i--)
                            RemoveMemberAt(i);
                    }
                    NotifyPropertyChanged("Base");
                }
            }
        }

        /// <inheritdoc/>
        public override int Size
        {
            get { return 8; }
        }

        public override int CalculateDependencyCount(Stack<DataType> dependencyStack)
        {
            return 0;
        }

        /// <inheritdoc/>
        public override IEnumerable<string> SupportedTypes
        {
            get
            {
                // The table is built on demand here, and GetBaseTypeSize relies on this getter
                // running before it reads _baseTypesSizes.
                if (_baseTypesSizes == null)
                {
                    _baseTypesSizes = new Dictionary<string, uint>();
                    _baseTypesSizes["BYTE"] = 8;
                    _baseTypesSizes["SINT"] = 8;
                    _baseTypesSizes["USINT"] = 8;
                    _baseTypesSizes["INT"] = 16;
                    _baseTypesSizes["UINT"] = 16;
                    _baseTypesSizes["WORD"] = 16;
                    _baseTypesSizes["DINT"] = 32;
                    _baseTypesSizes["UDINT"] = 32;
                    _baseTypesSizes["DWORD"] = 32;
                    _baseTypesSizes["LINT"] = 64;
                    _baseTypesSizes["ULINT"] = 64;
                    _baseTypesSizes["LWORD"] = 64;
                }
                return _baseTypesSizes.Keys;
            }
        }
        #endregion

        #region public methods

        private uint GetBaseTypeSize(string baseType)
        {
            // Reading SupportedTypes first guarantees the table exists before the indexer is used.
            if (SupportedTypes.Contains(baseType))
                return _baseTypesSizes[baseType];
            return 0;
        }
        /// <inheritdoc/>
        public override Jalvador.SharedLibrary.XSD.type_t ToGlobalData()
        {
            // Because && binds tighter than ||, a bit is kept when its name is non-empty and
            // differs from its bit number, or when it has a comment. For example, bit 3 named "3"
            // with no comment is dropped, while bit 3 named "Ready" is kept.
            return new XSD.type_t() { Definition = new XSD.bitField_t() { name = Name, id = Id, comment = Comment, @base = Base, bits = this.TypeMembers.Where(m => !string.IsNullOrEmpty(m.Name) && m.Name != m.Bit.ToString() || !string.IsNullOrEmpty(m.Comment)).Select(member => member.ToGlobalData() as XSD.bit_t).ToArray() } };
        }

        /// <inheritdoc/>
        public override void FromGlobalData(XSD.type_t type)
        {
            // Definitions that are not bit fields leave this instance unchanged.
            if (type.Definition is XSD.bitField_t structSource)
            {
                Name = structSource.name;
                Id = structSource.id;
                Comment = structSource.comment;
                // Base is assigned before the bits so the default members already exist, and each
                // stored bit then only overwrites the name and comment of its matching member.
                Base = structSource.@base;
                foreach (var member in structSource.bits)
                    AddMember(DataTypeBitFieldMember.FromGlobalData(this, member), -1);
            }
        }
        #endregion

        #region DataTypeWithMembers<DataTypeBitFieldMember>
        public override void AddMember(DataTypeMember newMember, int index)
        {
            // Members that are not bit members are ignored.
            if (newMember is DataTypeBitFieldMember memberBit)
            {
                // Matching by Bit keeps at most one member per bit, so a duplicate bit updates the
                // existing member instead of adding a second one.
                var existingMember = TypeMembers.FirstOrDefault(m => m.Bit == memberBit.Bit);
                if (existingMember != null)
                {
                    existingMember.Name = newMember.Name;
                    existingMember.Comment = newMember.Comment;
                }
                else
                    AddMemberCore(memberBit, index);
            }
        }

        public override DataTypeMember AddMember(string name, int index)
        {
            return null;
        }

        public override void MoveMember(DataType newDataType, DataTypeMember memberToMove, int index)
        {
        }

        public override void RemoveMember(DataTypeMember memberToRemove)
        {
            // Members of any other type are ignored.
            if (memberToRemove is DataTypeBitFieldMember memberBitToRemove)
                RemoveMemberCore(memberBitToRemove);
        }

        public override bool DependsOn(DataType other)
        {
            return false;
        }

        /// <inheritdoc/>
        public override int IndexOfMember(DataTypeMember member)
        {
            // Returns -1 for anything that is not a bit member.
            if (member is DataTypeBitFieldMember bitMember)
            {
                return IndexOfMemberCore(bitMember);
            }
            return -1;
        }

        /// <inheritdoc/>

        public override bool HasMemberWithSameName(string memberName, IGlobalItem globalItem, bool exludeGlobalItem)
        {
            // When excluding an item, the given item is removed from the comparison and names are
            // compared ignoring case. Otherwise names must match exactly, including case.
            if (exludeGlobalItem)
                return ((IEnumerable<IGlobalItem>)TypeMembers).Except(Enumerable.Repeat(globalItem, 1)).Any(m => string.Compare(m.Name, memberName, true) == 0);
            else
                return Members != null && TypeMembers.Any(m => m.Name == memberName);
        }
        #endregion
    }
}
