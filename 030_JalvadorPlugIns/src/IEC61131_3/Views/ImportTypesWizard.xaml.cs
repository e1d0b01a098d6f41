/*
 * Builds a two-page import wizard and the context shared by its pages. The first page picks the
 * file and the second previews and selects types. Setting FileName on the context loads the XML
 * file at once. The loaded Type elements are grouped into Structures, Enumerated and Bit Fields
 * nodes under a hidden root, and the struct entries are sorted by their reference counts.
 * ImportSelectedTypes then imports the selected leaves of each group into the IECContainer: enums,
 * then bit fields, then structs. The project's cached types are cleared afterward even if an
 * import throws.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml;
using Jalvador.BaseLib;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public static class ImportTypesWizard
    {
        public static WizardDialog CreateImportWizard(IECContainer project)
        {
            var context = new ImportTypesContext(project);

            var dialog = new WizardDialog()
            {
                DataContext = context,
                Title = Properties.Localizable.TitleImportTypes
            };

            // The pages are added in wizard order, file first and preview second, and both reach
            // the context through the dialog's DataContext.
            WizardPageBase page = new ImportTypesPage_File(dialog);

            dialog.AddPage(page);

            page = new ImportTypesPage_Preview(dialog);

            dialog.AddPage(page);

            return dialog;
        }

        public class ImportTypesContext : NotifyPropertyChangedBase
        {
            /// <summary>
            /// _items is the list exposed as Items and also the child list of _root, so group nodes
            /// added here become children of the root.
            /// </summary>
            private List<ImportExportTypes.Item> _items = new List<ImportExportTypes.Item>();
            public IEnumerable<ImportExportTypes.Item> Items { get { return _items; } }
            private string _fileName;
            private ImportExportTypes.Item _root;
            private ImportExportTypes.Item _structs;
            private ImportExportTypes.Item _enums;
            private ImportExportTypes.Item _bitFields;

            private IECContainer _project;

            public string FileName
            {
                get { return _fileName; }
                set
                {
                    // Reassigning the same name does not reload. A new name reloads synchronously
                    // after the change notice, and load errors such as a missing file or bad XML
                    // propagate to whoever set FileName.
                    if (_fileName != value)
                    {
                        _fileName = value;
                        NotifyPropertyChanged("FileName");
                        ImportXmlFile();
                    }
                }
            }

            public ImportTypesContext(IECContainer project)
            {
                _project = project;
                _root = new ImportExportTypes.Item("Types", _items, null);
            }

            private void DoImport(FrameworkElement sender, IEnumerable<ImportExportTypes.Item> types)
            {
                // A group is null when the file held no type of that kind, so there is nothing to
                // import for it.
                if (types != null)
                {
                    // Only ItemType leaves are imported, and each one only if it is individually
                    // selected.
                    foreach (var item in types.OfType<ImportExportTypes.ItemType>())
                    {
                        if (item.IsSelected)
                        {
                            item.ImportIntoProject(sender, _project);
                        }
                    }
                }
            }

            public void ImportSelectedTypes(FrameworkElement sender)
            {
                try
                {
                    var enums = _enums != null ? _enums.Items : null;
                    var bitFields = _bitFields != null ? _bitFields.Items : null;
                    var structs = _structs != null ? _structs.Items : null;

                    // Structs are imported last, in the order left by the reference-count sort in
                    // ImportXmlFile.
                    DoImport(sender, enums);
                    DoImport(sender, bitFields);
                    DoImport(sender, structs);
                }
                finally
                {
                    // This runs in finally, so the cache is cleared even when an import throws or
                    // is cancelled partway through.
                    _project.ClearCachedTypes();
                }
            }

            private void ImportXmlFile()
            {
                // All earlier groups are dropped first so that loading a second file never mixes
                // its types with the first one's.
                _items.Clear();
                List<ImportExportTypes.Item> structs = null;
                _structs = null;
                List<ImportExportTypes.Item> enums = null;
                _enums = null;
                List<ImportExportTypes.Item> bitFields = null;
                _bitFields = null;
                var xmlDoc = new XmlDocument();
                // With a null resolver, the XML loader does not fetch external DTDs or entities
                // referenced by the file.
                xmlDoc.XmlResolver = null;

                xmlDoc.Load(FileName);

                var itemTypes = new List<ImportExportTypes.ItemType>();

                // Only the first top-level element named Types is read (name compared
                // case-insensitively), and within it only direct children named Type. Every other
                // element is ignored.
                foreach (var element in xmlDoc.ChildNodes.OfType<XmlElement>())
                {
                    if (string.Equals("Types", element.Name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (var child in element.ChildNodes.OfType<XmlElement>())
                        {
                            if (string.Equals(child.Name, "Type", System.StringComparison.OrdinalIgnoreCase))
                            {
                                // If a description fails to load, the exception propagates. Items
                                // stays empty because _items was cleared and group nodes are only
                                // built after parsing.
                                var typeDescription = TypeDescription.LoadFromXml(child);

                                itemTypes.Add(new ImportExportTypes.ItemType(typeDescription));
                            }
                        }
                        break;
                    }
                }

                // Each group node is created on the first type of its kind, so group order follows
                // first appearance. For example, Enum, Struct, Enum gives [Enumerated, Structures]
                // with two enum leaves. Types of any other kind are dropped.
                foreach (var itemType in itemTypes)
                {
                    if (string.Equals(itemType.Description.ItemType, "Struct", System.StringComparison.OrdinalIgnoreCase))
                    {
                        // The local structs list is the group's own child list, so adding a type
                        // to it places that type under _structs.
                        if (_structs == null)
                        {
                            structs = new List<ImportExportTypes.Item>();
                            _structs = new ImportExportTypes.Item(Properties.Localizable.StrStructures, structs,
                                null);
                            _structs.SetParent(_root);
                            _items.Add(_structs);
                        }
                        itemType.SetParent(_structs);
                        structs.Add(itemType);
                    }
                    else if (string.Equals(itemType.Description.ItemType, "Enum", System.StringComparison.OrdinalIgnoreCase))
                    {
                        if (_enums == null)
                        {
                            enums = new List<ImportExportTypes.Item>();
                            _enums = new ImportExportTypes.Item(Properties.Localizable.StrEnumerated, enums,
                                null);
                            _enums.SetParent(_root);
                            _items.Add(_enums);
                        }
                        itemType.SetParent(_enums);
                        enums.Add(itemType);
                    }
                    else if (string.Equals(itemType.Description.ItemType, "BitField", System.StringComparison.OrdinalIgnoreCase))
                    {
                        if (_bitFields == null)
                        {
                            bitFields = new List<ImportExportTypes.Item>();
                            _bitFields = new ImportExportTypes.Item(Properties.Localizable.StrBitFields, bitFields,
                                null);
                            _bitFields.SetParent(_root);
                            _items.Add(_bitFields);
                        }
                        itemType.SetParent(_bitFields);
                        bitFields.Add(itemType);
                    }
                }

                // Only structs are re-referenced and sorted. UpdateReferences runs on every struct
                // before the sort so the comparer sees current reference data.
                if (structs != null)
                {
                    foreach (var itemType in structs.OfType<ImportExportTypes.ItemType>())
                    {
                        itemType.UpdateReferences();
                    }
                    structs.Sort(ImportExportTypes.ItemType.CompareByReferenceCounts);
                }
            }
        }
    }
}
