/*
 * TypeDescription flattens IEC types (struct or union, enum, bit field) into a name, subtype,
 * optional base type and member list, and reads and writes that as a "Type" XML element with
 * nested members. IECObjectType is the abstract base for project data types. It keeps its folder
 * location in project database properties: property 9 being non-empty marks the item external, and
 * property 4096 is read and written as the folder path. It clears the project's cached types on
 * dispose and on rename. It also offers a naming dialog for new types and a Move-only drag source.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Serializable summary of a data type. Members may be null, which SaveToXml tolerates and
    /// LoadFromXml produces when no member loads.
    /// </summary>
    public class TypeDescription
    {
        public string DisplayName { get; set; }
        public string ItemType { get; private set; }
        public string BaseType { get; private set; }

        public IEnumerable<MemberDescription> Members { get; private set; }

        public TypeDescription(string displayName, string itemType, string baseType, IEnumerable<MemberDescription> members)
        {
            DisplayName = displayName;
            ItemType = itemType;
            BaseType = baseType;
            Members = members;
        }

        /// <summary>
        /// Writes one Type element with Name and SubType attributes, then each member's own XML
        /// inside it. BaseType is written only when non-empty, so a null base type reads back as an
        /// empty string.
        /// </summary>
        public void SaveToXml(System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("Type");
            writer.WriteAttributeString("Name", DisplayName);
            writer.WriteAttributeString("SubType", ItemType);
            if (!string.IsNullOrEmpty(BaseType))
            {
                writer.WriteAttributeString("BaseType", BaseType);
            }
            if (Members != null)
            {
                foreach (var item in Members)
                {
                    item.SaveToXml(writer);
                }
            }

            writer.WriteEndElement();

        }

        /// <summary>
        /// Only direct child elements named "Member" are read, and members whose LoadFromXml
        /// returns null are dropped. Missing attributes come back from GetAttribute as empty
        /// strings.
        /// </summary>
        public static TypeDescription LoadFromXml(System.Xml.XmlElement element)
        {
                            var displayName = element.GetAttribute("Name");
                var itemType = element.GetAttribute("SubType");
                var baseType = element.GetAttribute("BaseType");
                // Stays null until the first member loads, so a type with no usable members gets
                // null Members rather than an empty list.
                List<MemberDescription> childs = null;
                foreach (System.Xml.XmlNode child in element.ChildNodes.OfType<System.Xml.XmlElement>())
                {
                    if (child.Name == "Member")
                    {
                        var memberDescr = MemberDescription.LoadFromXml(child as System.Xml.XmlElement);
                        if (memberDescr != null)
                        {
                            childs = childs ?? new List<MemberDescription>();
                            childs.Add(memberDescr);
                        }
                    }
                }
            return new TypeDescription(displayName, itemType, baseType, childs);
        }

        /// <summary>
        /// Builds one member per variable of the struct or union group as ordered name/value pairs.
        /// For example, a read-only STRING variable with no comment and no array gives Type,
        /// StringLength, IsReadOnly=true, IsInput and IsOutput.
        /// </summary>
        private static TypeDescription BuildDescriptionFromComplexType(IECObjectComplexType s)
        {
            List<MemberDescription> childs = new List<MemberDescription>();
            foreach (var variable in s.Group.Variables)
            {
                List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();
                values.Add(new KeyValuePair<string, string>("Type",variable.VariableType));
                // StringLength is only meaningful for STRING, matched case-insensitively.
                if (string.Equals(variable.VariableType, "STRING", StringComparison.OrdinalIgnoreCase))
                    values.Add(new KeyValuePair<string, string>("StringLength", variable.StringLength.ToString()));
                // IsReadOnly is only recorded when true, so its absence means false.
                if (variable.IsReadOnly)
                    values.Add(new KeyValuePair<string, string>("IsReadOnly", "true"));
                if (variable.IsArray)
                    values.Add(new KeyValuePair<string, string>("ArrayDimensions", variable.ArrayMultyDimension));
                if (!string.IsNullOrEmpty(variable.Comment))
                    values.Add(new KeyValuePair<string, string>("Comment", variable.Comment));
                // IsInput and IsOutput are always present and use bool.ToString, giving "True" or
                // "False", unlike the lowercase "true" used for IsReadOnly.
                values.Add(new KeyValuePair<string, string>("IsInput", variable.IsInput.ToString()));
                values.Add(new KeyValuePair<string, string>("IsOutput", variable.IsOutput.ToString()));

                childs.Add(new MemberDescription(variable.DisplayName, values));
            }
            // Any complex type that is not an IECObjectStruct is labelled "Union". Complex types
            // carry no base type.
            return new TypeDescription(s.DisplayName, s is IECObjectStruct ? "Struct" : "Union", string.Empty, childs);
        }

        /// <summary>
        /// Enum values become members with no attributes, one per value in EnumValues order.
        /// </summary>
        private static TypeDescription BuildDescriptionFromEnum(IECObjectEnum e)
        {
            List<MemberDescription> childs = new List<MemberDescription>();
            foreach(var val in e.EnumValues)
            {
                childs.Add(new MemberDescription(val, null));
            }
            return new TypeDescription(e.DisplayName, "Enum", string.Empty, childs);
        }

        /// <summary>
        /// Each bit contributes only its name, and the bit field's own base type goes into
        /// BaseType.
        /// </summary>
        private static TypeDescription BuildDescriptionFromBitField(IECObjectBitField b)
        {
            List<MemberDescription> childs = new List<MemberDescription>();
            foreach (var bit in b.Bits)
            {
                childs.Add(new MemberDescription(bit.Name, null));
            }
            return new TypeDescription(b.DisplayName, "BitField", b.BaseType, childs);
        }

        /// <summary>
        /// Dispatches on the runtime type, checking the complex type first. Any other kind of type
        /// yields null, which callers must handle.
        /// </summary>
        public static TypeDescription BuildDescription(IECObjectType type)
        {
            if (type is IECObjectComplexType)
            {
                return BuildDescriptionFromComplexType(type as IECObjectComplexType);
            }
            else if (type is IECObjectEnum)
            {
                return BuildDescriptionFromEnum(type as IECObjectEnum);
            }
            else if (type is IECObjectBitField)
            {
                return BuildDescriptionFromBitField(type as IECObjectBitField);
            }
            else
            {
                return null;
            }
        }
    }

    public abstract class IECObjectType : IECObject, SharedLibrary.IDragDropSource, SharedLibrary.IDragDropDataSource
    {
        /// <summary>
        /// Names of the system integer and bit-string types offered as bit field base types, ten
        /// entries in all.
        /// </summary>
        private static IEnumerable<string> _baseBitFieldTypes = new string[]
        {
            SharedLibrary.Global.SystemDataTypes.SmallSignedInteger.Name,
            SharedLibrary.Global.SystemDataTypes.SmallUnsignedInteger.Name,
            SharedLibrary.Global.SystemDataTypes.Byte.Name,
            SharedLibrary.Global.SystemDataTypes.SignedInteger.Name,
            SharedLibrary.Global.SystemDataTypes.UnsignedInteger.Name,
            SharedLibrary.Global.SystemDataTypes.Word.Name,
            SharedLibrary.Global.SystemDataTypes.SignedInteger32bits.Name,
            SharedLibrary.Global.SystemDataTypes.UnsignedInteger32bits.Name,
            SharedLibrary.Global.SystemDataTypes.DoubleWord.Name,
            SharedLibrary.Global.SystemDataTypes.LongSignedInteger.Name
        };

        /// <summary>
        /// The list this type belongs to, shared with its siblings. Index is derived from it.
        /// </summary>
        protected IList<IECObjectType> _container;

        public static IEnumerable<string> BaseBitFieldTypes
        {
            get { return _baseBitFieldTypes; }
        }

        public abstract bool DependsOn(IECObjectType type);

        /// <summary>
        /// Returns the size in bits of the named system type, or 0 when the name is not a known
        /// system type.
        /// </summary>
        public static uint GetBitFieldBaseTypeSize(string baseType)
        {
            var bt = SharedLibrary.Global.SystemDataTypes.GetTypeByName(baseType);
            if (bt != null) return bt.SizeInBits;
            return 0;
        }

        /// <summary>
        /// Always drops the container's cached types when a container exists. The rename
        /// notification is sent only when both the old and the new name are given.
        /// </summary>
        protected void UpdateProjectTypes(string oldName = null, string newName = null)
        {
            if (Container != null)
            {
                Container.ClearCachedTypes();
            }
            if (oldName != null && newName != null)
            {
                Container.OnTypeRenamed(oldName, newName);
            }
        }

        /// <summary>
        /// Places the type in a folder from the database. An external item goes into a root folder
        /// named after property 9, with '|' trimmed: "|Lib|" becomes "\Lib\". Other items use the
        /// stored folder path. Both fall back to the project's default folder. Assigning Folder
        /// runs the overriding setter below.
        /// </summary>
        protected IECObjectType(IECContainer project, uint itemID, IList<IECObjectType> container)
            : base(project, itemID, null, VirtualFolderItemType.Item)
        {
            _container = container;

            if (this.IsExternal)
            {
                //external item directly under program root
                var name = NativeAPI.DBSrv.GetProperty(Container.DbClient, Container.ProjectID, ItemID, 9);
                this.Folder = project.FindFolder($"\\{name.Trim('|')}\\", project.EnsureDefaultFolder(this));
            }
            else
            {
                var folderFullPath = NativeAPI.DBSrv.GetProperty(Container.DbClient, Container.ProjectID, ItemID, 4096);
                this.Folder = project.FindFolder(folderFullPath, project.EnsureDefaultFolder(this));
            }
        }

        /// <summary>
        /// Uses the given folder directly, with no database lookup.
        /// </summary>
        protected IECObjectType(IECContainer project, uint itemID, IList<IECObjectType> container, VirtualFolder folder)
            : base(project, itemID, folder, VirtualFolderItemType.Item)
        {
            _container = container;
        }

        /// <summary>
        /// Virtual so that derived types can also match ids other than their own ItemID.
        /// </summary>
        public virtual bool MatchTypeId(uint id)
        {
            return this.ItemID == id;
        }

        /// <summary>
        /// On managed disposal, clears cached project types so the disposed type is no longer
        /// served from the cache.
        /// </summary>
        protected override void OnDispose(bool isDisposing)
        {
            if (isDisposing)
            {
                UpdateProjectTypes();
            }
            base.OnDispose(isDisposing);
        }

        public override VirtualFolder Folder
        {
            get
            {
                return base.Folder;
            }
            // External items store nothing and only raise IsHidden on the folder. For the rest,
            // the default folder is stored as an empty string, and the database is written only
            // when the stored value would change.
            set
            {
                base.Folder = value;
                if (value != null)
                {
                    if (IsExternal)
                    {
                        //nothing to store
                        this.Folder.NotifyPropertyChanged("IsHidden");
                    }
                    else
                    {
                        var oldFolderFullPath = NativeAPI.DBSrv.GetProperty(Container.DbClient, Container.ProjectID, ItemID, 4096);
                        var newValueIsDefault = value == Container.EnsureDefaultFolder(this);
                        var oldValueIsDefault = string.IsNullOrEmpty(oldFolderFullPath);
                        var newFolderFullPath = newValueIsDefault ? string.Empty : value.FullPath;

                        // Example: moving from the default folder (stored "") to a folder with
                        // FullPath "\A\" gives oldValueIsDefault true and newValueIsDefault false.
                        // The code writes "\A\", marks the project dirty and creates the folder if
                        // it does not exist yet.
                        if (oldValueIsDefault != newValueIsDefault || newFolderFullPath != oldFolderFullPath)
                        {
                            NativeAPI.DBSrv.SetProperty(Container.DbClient, Container.ProjectID, ItemID, 4096, newFolderFullPath);
                            Container.SetDirty("IECObjectPOU.Folder");
                            if (!newValueIsDefault)
                            {
                                // The default folder is not created here. Only a non-default
                                // target must exist in the project before the item points into it.
                                if (!value.IsCreated)
                                {
                                    //create the sub folders
                                    value.Create();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Once the folder's id or display name changes, the stored path is refreshed from its
        /// FullPath. This happens only after the folder has been created, since earlier the path is
        /// written by the Folder setter.
        /// </summary>
        protected override void OnFolderPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnFolderPropertyChanged(sender, e);
            if (e.PropertyName=="ItemID" || e.PropertyName == "DisplayName")
            {
                if (this.Folder.IsCreated)
                {
                    NativeAPI.DBSrv.SetProperty(Container.DbClient, Container.ProjectID, ItemID, 4096, Folder.FullPath);
                }
            }
        }

        /// <summary>
        /// Types are never reported as locked, and assignments are ignored.
        /// </summary>
        public override bool IsLocked
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Queries the database on every read rather than caching, so it reflects the current value
        /// of property 9.
        /// </summary>
        public override bool IsExternal
        {
            get
            {
                return !String.IsNullOrEmpty(NativeAPI.DBSrv.GetProperty(Container.DbClient, Container.ProjectID, ItemID, 9));
            }
        }

        /// <summary>
        /// Runs the base removal first, then deletes the type from the container's type store.
        /// </summary>
        public override void RemoveFromProject()
        {
            base.RemoveFromProject();
            Container.DeleteType(this);
        }

        /// <summary>
        /// Wrapper that uses the copy-type title and the prompt for a new type name.
        /// </summary>
        public static string PromptForNewTypeName(FrameworkElement sender, IECContainer project, string baseName)
        {
            return SelectNewTypeName(sender, project, baseName, Properties.Localizable.TitleCopyType, Properties.Localizable.StrEnterNewTypeName);
        }

        /// <summary>
        /// Pre-fills a generated unique name and validates each entry through the name generator.
        /// Returns the trimmed name on confirmation, or null when the dialog is cancelled.
        /// </summary>
        public static string SelectNewTypeName(FrameworkElement sender, IECContainer project, string baseName, string title, string header)
        {
            string newName = ServiceManager.GetService<IECNameGenerator>().GenerateNewProgramOrTypeName(baseName, project);

            SharedLibrary.NameDialog dlg = new SharedLibrary.NameDialog(header, (obj, name) =>
            {
                return ServiceManager.GetService<IECNameGenerator>().ValidateNewProgramOrTypeName(name, project);
            }
        );
            dlg.Title = title;
            dlg.CharacterCasing = System.Windows.Controls.CharacterCasing.Normal;
            dlg.ItemName = newName;

            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dlg.ShowInTaskbar = false;
            dlg.ErrorAsToolTip = true;
            dlg.SizeToContent = SizeToContent.WidthAndHeight;

            if (project.MainWindow.ShowChildDialog(sender, dlg, true, WindowLocation.CenterScreen) == true)
            {
                return dlg.ItemName.Trim();
            }
            return null;
        }

        /// <summary>
        /// Position in the shared container list, or -1 if this type is not in it, per
        /// IList.IndexOf.
        /// </summary>
        public int Index { get { return _container.IndexOf(this); } }

        /// <summary>
        /// Tags find/replace hits so they are reported against a type element.
        /// </summary>
        public override FindReplaceResult CreateFindReplaceResult(string lineText, int lineNumber, int posLineStart, int posMatch, int matchLength, SharedLibrary.IFindReplaceTextParams search)
        {
            var r = base.CreateFindReplaceResult(lineText, lineNumber, posLineStart, posMatch, matchLength, search);
            r.ElementTarget = CodeElement.Target.Type;
            return r;
        }

        #region drag/drop

        /// <summary>
        /// Starts a Move-only drag whose payload is this object, keyed by the IECObjectType type so
        /// drop targets can look it up by that type.
        /// </summary>
        public void DoDragDrop(DependencyObject source)
        {
            DataObject d = new DataObject();

            DragDropEffects allowedEffects = DragDropEffects.Move;
            d.SetData(typeof(IECObjectType), this);
            DragDrop.DoDragDrop(source, d, allowedEffects);
        }

        #endregion

        /// <summary>
        /// Puts the same payload as DoDragDrop into a caller-supplied data object and reports Move
        /// as the only allowed effect.
        /// </summary>
        public DragDropEffects FillDragData(IDataObject dataObject)
        {
            var allowedEffects = DragDropEffects.Move;
            dataObject.SetData(typeof(IECObjectType), this);

            return allowedEffects;
        }
    }
}
