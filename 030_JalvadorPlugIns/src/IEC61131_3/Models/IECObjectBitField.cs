using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// A bit field data type of an IEC project: an integer base type whose bits carry names. The
    /// database keeps the base type and the named bits as "base;index=name,index=name...".
    /// </summary>
    public class IECObjectBitField : IECObjectType
    {
        /// <summary>
        /// One named bit; a renamed bit is stored by ApplyBitNames.
        /// </summary>
        public class Bit
        {
            public Bit(uint bitIndex, string name)
            {
                BitIndex = bitIndex;
                Name = name;
            }

            public uint BitIndex { get; private set; }

            public string Name { get; private set; }

            public void SetName(string name)
            {
                Name = name;
            }
        }

        private List<Bit> _bits;

        public IECObjectBitField(IECContainer project, uint itemID, IList<IECObjectType> container)
            : base(project, itemID, container)
        {
        }

        /// <summary>
        /// Creates the type in the database; throws when the name is refused.
        /// </summary>
        public IECObjectBitField(IECContainer project, string name, string baseName, IList<IECObjectType> container, IDictionary<UInt32, string> bitsInfo)
            : base(project, CreateType(project, name, baseName, bitsInfo), container)
        {
        }

        private static uint CreateType(IECContainer project, string name, string baseName, IDictionary<UInt32, string> bitsInfo)
        {
            uint id;
            using (new DisableOnlineChange(project))
                id = DBSrv.CreateBitFieldType(project.DbClient, project.ProjectID, name, Format(baseName, bitsInfo));
            if (id == 0)
                throw new ApplicationException(string.Format(Localizable.FormatCantCreateType, name));
            return id;
        }

        private static string Format(string baseName, IEnumerable<KeyValuePair<uint, string>> bits)
        {
            return baseName + ";" + string.Join(",", (bits ?? Enumerable.Empty<KeyValuePair<uint, string>>())
                                                     .OrderBy(b => b.Key)
                                                     .Select(b => string.Format(CultureInfo.InvariantCulture, "{0}={1}", b.Key, b.Value)));
        }

        private static void Parse(string text, out string baseName, out List<Bit> bits)
        {
            bits = new List<Bit>();
            baseName = string.Empty;
            if (string.IsNullOrEmpty(text))
                return;
            int semicolon = text.IndexOf(';');
            baseName = semicolon < 0 ? text : text.Substring(0, semicolon);
            if (semicolon < 0)
                return;
            foreach (string item in text.Substring(semicolon + 1).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = item.IndexOf('=');
                uint index;
                if (eq > 0 && uint.TryParse(item.Substring(0, eq), NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
                    bits.Add(new Bit(index, item.Substring(eq + 1)));
            }
        }

        private static string ReadText(uint clientID, uint projectID, uint typeID)
        {
            using (DBSrv.LockStringValueBuffer())
                return PtrToString.PtrToStringUnicode(DBSrv.GetTypeValues(clientID, projectID, typeID));
        }

        /// <summary>
        /// The names of the named bits of a bit field type, in bit order.
        /// </summary>
        public static List<string> GetBitNames(uint clientID, uint projectID, uint typeID)
        {
            string baseName;
            List<Bit> bits;
            Parse(ReadText(clientID, projectID, typeID), out baseName, out bits);
            return bits.OrderBy(b => b.BitIndex).Select(b => b.Name).ToList();
        }

        public override string ItemType
        {
            get { return Localizable.StrBitFields; }
        }

        public override string DisplayName
        {
            get
            {
                uint flags;
                using (DBSrv.LockStringValueBuffer())
                    return PtrToString.PtrToStringUnicode(DBSrv.GetTypeDesc(Container.DbClient, Container.ProjectID, ItemID, out flags));
            }
            set
            {
                string oldName = DisplayName;
                if (value == oldName)
                    return;
                uint error = DBSrv.RenameType(Container.DbClient, Container.ProjectID, ItemID, value);
                if (error != DBConst.IEC_OK)
                    throw new ApplicationException(PtrToString.PtrToStringUnicode(DBSrv.GetMessage(error)));
                UpdateProjectTypes(oldName, value);
                NotifyPropertyChanged("DisplayName");
                Container.OnTypeChangeEvent((int)ItemID, IECContainer.TypeChangedEventType.Renamed);
                Container.SetDirty("IECObjectBitField.DisplayName");
            }
        }

        public override string Comment
        {
            get
            {
                uint length = DBSrv.GetCommentLength(Container.DbClient, Container.ProjectID, ItemID, 2);
                return DBSrv.GetComment(Container.DbClient, Container.ProjectID, ItemID, 2, length + 1);
            }
            set
            {
                if (value != Comment)
                {
                    DBSrv.SetComment(Container.DbClient, Container.ProjectID, ItemID, 2, value);
                    NotifyPropertyChanged("Comment");
                    Container.SetDirty("IECObjectBitField.Comment");
                }
            }
        }

        /// <summary>
        /// The integer type the bits belong to.
        /// </summary>
        public string BaseType
        {
            get
            {
                string baseName;
                List<Bit> bits;
                Parse(ReadText(Container.DbClient, Container.ProjectID, ItemID), out baseName, out bits);
                return baseName;
            }
            set
            {
                if (value != BaseType)
                {
                    Store(value, Bits);
                    NotifyPropertyChanged("BaseType");
                }
            }
        }

        /// <summary>
        /// The named bits in bit order. The list is kept, so that bits renamed with SetName are
        /// stored by ApplyBitNames.
        /// </summary>
        public IEnumerable<Bit> Bits
        {
            get
            {
                if (_bits == null)
                {
                    string baseName;
                    Parse(ReadText(Container.DbClient, Container.ProjectID, ItemID), out baseName, out _bits);
                    _bits = _bits.OrderBy(b => b.BitIndex).ToList();
                }
                return _bits;
            }
        }

        /// <summary>
        /// Stores the names of the bits as they are now.
        /// </summary>
        public void ApplyBitNames()
        {
            Store(BaseType, Bits);
            NotifyPropertyChanged("Bits");
        }

        /// <summary>
        /// Replaces the named bits.
        /// </summary>
        public void SetBits(IDictionary<uint, string> bitsInfo)
        {
            _bits = null;
            DBSrv.SetTypeValues(Container.DbClient, Container.ProjectID, ItemID, Format(BaseType, bitsInfo));
            NotifyPropertyChanged("Bits");
            Container.OnTypeChangeEvent((int)ItemID, IECContainer.TypeChangedEventType.Changed);
            Container.SetDirty("IECObjectBitField.Bits");
        }

        private void Store(string baseName, IEnumerable<Bit> bits)
        {
            DBSrv.SetTypeValues(Container.DbClient, Container.ProjectID, ItemID, Format(baseName, bits.Select(b => new KeyValuePair<uint, string>(b.BitIndex, b.Name))));
            Container.OnTypeChangeEvent((int)ItemID, IECContainer.TypeChangedEventType.Changed);
            Container.SetDirty("IECObjectBitField");
        }

        /// <summary>
        /// A copy of the bit field under a new name, with its base type, named bits and comment.
        /// </summary>
        public override IECObject Copy(string newName)
        {
            return Container.AddNewBitFieldType(newName, BaseType, -1, Comment, Bits.ToDictionary(b => b.BitIndex, b => b.Name));
        }

        /// <summary>
        /// A bit field holds no other type.
        /// </summary>
        public override bool DependsOn(IECObjectType type)
        {
            return false;
        }
    }
}
