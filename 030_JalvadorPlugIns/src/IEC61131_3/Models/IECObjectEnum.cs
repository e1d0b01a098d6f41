using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// An enumerated data type of an IEC project. The database keeps its name and its values, a
    /// comma separated list in declaration order (the first value is 0).
    /// </summary>
    public class IECObjectEnum : IECObjectType
    {
        public IECObjectEnum(IECContainer project, uint itemID, IList<IECObjectType> container)
            : base(project, itemID, container)
        {
        }

        /// <summary>
        /// Creates the type in the database; throws when the name is refused.
        /// </summary>
        public IECObjectEnum(IECContainer project, string name, IEnumerable<string> values, IList<IECObjectType> container)
            : base(project, CreateType(project, name, values), container)
        {
        }

        private static uint CreateType(IECContainer project, string name, IEnumerable<string> values)
        {
            uint id;
            using (new DisableOnlineChange(project))
                id = DBSrv.CreateEnumType(project.DbClient, project.ProjectID, name, string.Join(",", values ?? Enumerable.Empty<string>()));
            if (id == 0)
                throw new ApplicationException(string.Format(Localizable.FormatCantCreateType, name));
            return id;
        }

        public override string ItemType
        {
            get { return Localizable.StrEnumerated; }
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
                Container.SetDirty("IECObjectEnum.DisplayName");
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
                    Container.SetDirty("IECObjectEnum.Comment");
                }
            }
        }

        /// <summary>
        /// The values in declaration order.
        /// </summary>
        public IEnumerable<string> EnumValues
        {
            get
            {
                string values;
                using (DBSrv.LockStringValueBuffer())
                    values = PtrToString.PtrToStringUnicode(DBSrv.GetTypeValues(Container.DbClient, Container.ProjectID, ItemID));
                return string.IsNullOrEmpty(values) ? new List<string>() : values.Split(',').Select(v => v.Trim()).ToList();
            }
            set
            {
                string values = string.Join(",", value ?? Enumerable.Empty<string>());
                DBSrv.SetTypeValues(Container.DbClient, Container.ProjectID, ItemID, values);
                NotifyPropertyChanged("EnumValues");
                Container.OnTypeChangeEvent((int)ItemID, IECContainer.TypeChangedEventType.Changed);
                Container.SetDirty("IECObjectEnum.EnumValues");
            }
        }

        /// <summary>
        /// A copy of the enumeration under a new name, with its values and comment.
        /// </summary>
        public override IECObject Copy(string newName)
        {
            return Container.AddNewEnumType(newName, Comment, EnumValues);
        }

        /// <summary>
        /// An enumeration holds no other type.
        /// </summary>
        public override bool DependsOn(IECObjectType type)
        {
            return false;
        }
    }
}
