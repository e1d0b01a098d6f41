using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// The tree the type export and import wizards show: groups (structures, enumerations, bit
    /// fields, libraries) whose leaves are the types (ItemType, each with its description as the
    /// types file holds it). A group is selected when one of its types is; selecting it selects
    /// them all.
    /// </summary>
    public static class ImportExportTypes
    {
        public class Item : NotifyPropertyChangedBase
        {
            private readonly string _header;
            private readonly IEnumerable<Item> _items;
            private Item _parent;
            private bool _isSelected;
            private bool _canBeSelected;
            private string _reason;

            public Item(string header, IEnumerable<Item> items, Item parent = null, bool defaultSelectedValue = false, bool canBeSelected = true, string reason = "")
            {
                _header = header;
                _items = items;
                _parent = parent;
                _isSelected = defaultSelectedValue;
                _canBeSelected = canBeSelected;
                _reason = reason ?? string.Empty;
            }

            public string Header { get { return _header; } }

            public IEnumerable<Item> Items { get { return _items; } }

            public Item Parent { get { return _parent; } }

            public Item Root { get { return _parent == null ? this : _parent.Root; } }

            public string Reason { get { return _reason; } }

            public virtual bool CanBeSelected { get { return _canBeSelected; } }

            public void SetParent(Item parent)
            {
                _parent = parent;
            }

            public void DisableSelection(string reason)
            {
                _reason = reason ?? string.Empty;
                _canBeSelected = false;
                NotifyPropertyChanged("Reason");
                NotifyPropertyChanged("CanBeSelected");
            }

            public virtual bool IsSelected
            {
                get
                {
                    if (!CanBeSelected)
                        return false;
                    if (_items != null)
                        return _items.Any(i => i.IsSelected);
                    return _isSelected;
                }
                set
                {
                    if (IsSelected == value)
                        return;
                    _isSelected = value;
                    if (_items != null)
                    {
                        foreach (Item item in _items.Reverse())
                            item.IsSelected = value;
                    }
                    NotifyPropertyChanged("IsSelected");
                    _parent?.NotifyPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// A type of the tree. Its references count how many other structures of its group have a
        /// member of it, so the types used by others can be imported first.
        /// </summary>
        public class ItemType : Item
        {
            private int _referenceCount;

            /// <summary>
            /// A type read from a types file, to import.
            /// </summary>
            public ItemType(TypeDescription description)
                : base(description.DisplayName, null, null, true, true, string.Empty)
            {
                Description = description;
            }

            /// <summary>
            /// A type of the project, to export.
            /// </summary>
            public ItemType(IECObjectType type, Item parent, bool defaultSelectedValue, bool canBeSelected = true, string reason = "")
                : base(type.DisplayName, null, parent, defaultSelectedValue, canBeSelected, reason)
            {
                Description = TypeDescription.BuildDescription(type);
            }

            public TypeDescription Description { get; private set; }

            public int ReferenceCount { get { return _referenceCount; } }

            /// <summary>
            /// The names of the types the members are of.
            /// </summary>
            public IEnumerable<string> MemberTypes
            {
                get { return Description.Members?.Select(m => m["Type"]).Where(t => !string.IsNullOrEmpty(t)) ?? Enumerable.Empty<string>(); }
            }

            /// <summary>
            /// Counts the other types of the group that have a member of this type.
            /// </summary>
            public void UpdateReferences()
            {
                IEnumerable<ItemType> siblings = Parent?.Items?.OfType<ItemType>() ?? Enumerable.Empty<ItemType>();
                _referenceCount = siblings.Count(s => s != this && s.MemberTypes.Any(t => string.Equals(t, Description.DisplayName, StringComparison.OrdinalIgnoreCase)));
            }

            /// <summary>
            /// The types referenced more come first; then by name.
            /// </summary>
            public static int CompareByReferenceCounts(Item a, Item b)
            {
                ItemType ta = a as ItemType;
                ItemType tb = b as ItemType;
                int byCount = (tb?.ReferenceCount ?? 0).CompareTo(ta?.ReferenceCount ?? 0);
                return byCount != 0 ? byCount : string.Compare(a?.Header, b?.Header, StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>
            /// Creates the type in the project; a type of that name that exists already is kept
            /// and the imported one takes a new name the user gives (it is not imported when he
            /// gives none).
            /// </summary>
            public void ImportIntoProject(FrameworkElement sender, IECContainer project)
            {
                string name = Description.DisplayName;
                if (project.FindUserType(name) != null)
                {
                    name = IECObjectType.SelectNewTypeName(sender, project, name, Localizable.TitleDuplicateTypeName, Localizable.StrEnterNewTypeName);
                    if (string.IsNullOrEmpty(name))
                        return;
                }
                List<MemberDescription> members = Description.Members?.ToList() ?? new List<MemberDescription>();
                switch (Description.ItemType)
                {
                    case "Enum":
                        project.AddNewEnumType(name, string.Empty, members.Select(m => m.Name));
                        break;
                    case "BitField":
                        Dictionary<uint, string> bits = new Dictionary<uint, string>();
                        for (int i = 0; i < members.Count; i++)
                            bits[(uint)i] = members[i].Name;
                        project.AddNewBitFieldType(name, Description.BaseType, -1, string.Empty, bits);
                        break;
                    default:
                        IECObjectComplexType complex = string.Equals(Description.ItemType, "Union", StringComparison.OrdinalIgnoreCase)
                            ? (IECObjectComplexType)project.AddNewUnionType(name, string.Empty)
                            : project.AddNewStructureType(name, string.Empty);
                        foreach (MemberDescription member in members)
                        {
                            int length;
                            int.TryParse(member["StringLength"], out length);
                            complex.Group.CreateVariable(member["Type"], length, string.Equals(member["IsInput"], "true", StringComparison.OrdinalIgnoreCase),
                                                         string.Equals(member["IsOutput"], "true", StringComparison.OrdinalIgnoreCase), member.Name, -1, null,
                                                         member["Comment"] ?? string.Empty, string.Equals(member["IsReadOnly"], "true", StringComparison.OrdinalIgnoreCase),
                                                         member["ArrayDimensions"] ?? string.Empty);
                        }
                        break;
                }
            }
        }
    }
}
