using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Jalvador.BaseLib;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.SharedLibrary;
using System.Linq;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    public static class ImportTypesWizard
    {
        /// <summary>
        /// Both pages share the context through DataContext. The file page comes first, then the
        /// preview.
        /// </summary>
        public static WizardDialog CreateImportWizard(IECProject project)
        {
            ImportTypesContext context = new ImportTypesContext(project);
            WizardDialog dialog = new WizardDialog();
            dialog.DataContext = context;
            dialog.Title = Localizable.TitleImportTypes;
            dialog.AddPage(new ImportTypesPage_File(dialog));
            dialog.AddPage(new ImportTypesPage_Preview(dialog));
            return dialog;
        }

        public class ImportTypesContext : NotifyPropertyChangedBase
        {
            List<ImportExportTypes.Item> _items = new List<ImportExportTypes.Item>();
            string _fileName;
            IECProject _project;

            public ImportTypesContext(IECProject project)
            {
                _project = project;
            }
            /// <summary>
            /// A new file name reloads the items at once, and an unchanged name does not. Load and
            /// parse exceptions propagate out of this setter.
            /// </summary>
            public string FileName
            {
                get { return _fileName; }
                set
                {
                    if (_fileName != value)
                    {
                        _fileName = value;
                        NotifyPropertyChanged("FileName");
                        ImportXmlFile();
                    }
                }
            }
            public IEnumerable<ImportExportTypes.Item> Items
            {
                get { return _items; }
            }

            /// <summary>
            /// Only selected types under each header item are imported, in the order held in Items,
            /// which puts structures in their sorted order.
            /// </summary>
            public void ImportSelectedTypes()
            {
                try
                {
                    foreach (var item in Items)
                    {
                        foreach (ImportExportTypes.ItemType t in item.Items.OfType<ImportExportTypes.ItemType>())
                        {
                            if(t.IsSelected)
                                t.ImportIntoProject(_project);
                        }
                    }
                }
                finally
                {
                    // Raised even if an import throws partway, so types imported before the
                    // failure still show up.
                    _project.NotifyPropertyChanged("AllAvailableTypes");
                }
            }

            void ImportXmlFile()
            {
                // Clear first so a new file replaces the old items. If loading throws, the list is
                // left empty.
                _items.Clear();
                XmlDocument xdoc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched.
                xdoc.XmlResolver = null;
                xdoc.Load(FileName);
                List<ImportExportTypes.ItemType> array = new List<ImportExportTypes.ItemType>();

                // The xml we load should look something like this:
                // <Types>
                //    <Type ItemType="Enum" Datatype="bitName" ExtendsDatatype="uint_8">
                //        <Children>
                //            <Type Datatype="example" Value="0" Comments="NONE NONE NONE NONE NONE NONE NONE " />
                //            <Type Datatype="full_auto" Value="1" Comments="NONE NONE NONE NONE NONE NONE NONE " />
                //            <Type Datatype="manual" Value="2" Comments="NONE NONE NONE NONE NONE NONE NONE " />
                //            <Type Datatype="semi_auto" Value="3" Comments="NONE NONE NONE NONE NONE NONE NONE " />
                //        </Children>
                //        <Comments>NONE NONE NONE NONE NONE NONE NONE </Comments>
                //    </Type>
                //    <Type ItemType="Struct" Datatype="bitName_struct" ExtendsDatatype="">
                //        <Children>
                //            <Type Datatype="axis" Type="4" Comments="NONE NONE NONE NONE NONE NONE NONE " />
                //            <Type Datatype="mode" Type="7" Comments="NONE NONE NONE NONE NONE NONE NONE " />
                //        </Children>
                //        <Comments>NONE NONE NONE NONE NONE NONE NONE </Comments>
                //    </Type>
                // </Types>

                foreach (XmlElement typeNode in xdoc.ChildNodes.OfType<XmlElement>())
                {
                    // Our top-level node is "Types" node.
                    if (String.Compare("Types", typeNode.Name, true) == 0)
                    {
                        // Lets load each node and create our type descriptions
                        foreach (XmlElement child in typeNode.ChildNodes.OfType<XmlElement>())
                        {
                            // Verify that this is a "Type" node
                            if (String.Compare(child.Name, "Type", true) == 0)
                            {
                                // Load this into a data structure, and create an item for it
                                ImportExportTypes.TypeDescription desc = ImportExportTypes.TypeDescription.LoadFromXml(child);
                                array.Add(new ImportExportTypes.ItemType(desc));
                            }
                        }
                        // Only the first "Types" element is read; element names are compared
                        // ignoring case.
                        break;
                    }
                }
                // Header items are created lazily, so a category with no types gets no header.
                // Headers appear in the order their first type occurs in the file.
                ImportExportTypes.Item structuresItem = null;
                List<ImportExportTypes.Item> structures = null;
                ImportExportTypes.Item enumeratedItem = null;
                List<ImportExportTypes.Item> enumeratedItems = null;
                ImportExportTypes.Item bitfieldItem = null;
                List<ImportExportTypes.Item> bitfieldItems = null;

                // Now we need to group the types into their correct header items.
                foreach (ImportExportTypes.ItemType i in array)
                {
                    // ItemType is compared ignoring case; types with any other ItemType are
                    // dropped from the preview.
                    if (String.Compare(i.Description.ItemType, "Struct", true) == 0)
                    {
                        if (structures == null)
                        {
                            structures = new List<ImportExportTypes.Item>();
                            structuresItem = new ImportExportTypes.Item(Localizable.StrStructures, structures, null, true);
                            _items.Add(structuresItem);
                        }
                        i.SetParent(structuresItem);
                        structures.Add(i);
                    }
                    else if (String.Compare(i.Description.ItemType, "Enum", true) == 0)
                    {
                        if (enumeratedItems == null)
                        {
                            enumeratedItems = new List<ImportExportTypes.Item>();
                            enumeratedItem = new ImportExportTypes.Item(Localizable.StrEnumerated, enumeratedItems, null, true);
                            _items.Add(enumeratedItem);
                        }
                        i.SetParent(enumeratedItem);
                        enumeratedItems.Add(i);
                    }
                    else if (String.Compare(i.Description.ItemType, "BitField", true) == 0)
                    {
                        if (bitfieldItems == null)
                        {
                            bitfieldItems = new List<ImportExportTypes.Item>();
                            bitfieldItem = new ImportExportTypes.Item(Localizable.StrBitFields, bitfieldItems, null, true);
                            _items.Add(bitfieldItem);
                        }
                        i.SetParent(bitfieldItem);
                        bitfieldItems.Add(i);
                    }
                }

                // Only structures are updated and sorted; enumerations and bit fields keep file
                // order.
                if (structures != null)
                {
                    foreach (ImportExportTypes.ItemType t in structures.OfType<ImportExportTypes.ItemType>())
                    {
                        t.UpdateReferences();
                    }

                    // The reference counts used by this comparison come from UpdateReferences, so
                    // the loop above must run first.
                    structures.Sort(new Comparison<ImportExportTypes.Item>(ImportExportTypes.ItemType.CompareByReferenceCounts));

                }
            }
        }
    }
}
