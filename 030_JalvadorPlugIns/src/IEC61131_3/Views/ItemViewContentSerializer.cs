/*
 * Stores per-user view settings for IEC program editors in an XmlRegistry and keeps them in step
 * when programs are deleted or renamed. All programs of one container share a registry entry keyed
 * by the container's hibernation id. Inside its "Document" element, each program has an element
 * named with its XML-encoded item name. That element holds either a "Document" for the whole
 * editor or, for an SFC child view, a "Level_ItemID" element with its own "Document". Serialize
 * writes this tree and Deserialize reads it back, while the delete and rename overrides edit the
 * program element directly.
 */
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary;
using System.Xml;
using System.Xml.Linq;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    internal class ItemViewContentSerializer : DocumentContentSerializerBase
    {
        public ItemViewContentSerializer() : base("IEC")
        {
        }
        /// <summary>
        /// The id comes from the display name of the container that holds the edited object, not
        /// from the object itself, so every editor in one container maps to the same registry
        /// entry. A null control gives an empty id, and then Serialize and Deserialize do nothing.
        /// </summary>
        protected override string GenerateHibernationIdFor(IDocumentControl content)
        {
            if (content != null)
            {
                IECObject iecObject = (content as ItemViewControl).Container.DataContext as IECObject;
                return base.GenerateHibernationIdFor(iecObject.Container.DisplayName);
            }
            return string.Empty;
        }
        /// <summary>
        /// The item name is XML-encoded so any name is a legal element name; for example "My Prog"
        /// becomes "My_x0020_Prog". DeleteItemsContent and RenameItemsContent encode the same way,
        /// so they find the element written here.
        /// </summary>
        private string ProgramNameFromEditor(IDocumentControl content)
        {
            if (content != null)
            {
                IECObject iecObject = (content as ItemViewControl).Container.DataContext as IECObject;
                return XmlConvert.EncodeName(iecObject.ItemName);
            }
            return string.Empty;
        }
        /// <summary>
        /// With Level 2 and ItemID 15 the result is "_x0032__15", because EncodeName escapes the
        /// leading digit.
        /// </summary>
        private string SfcChildNameFromEditor(SFCChildContext context)
        {
            // Builds names like "2_15" for level 2, item 15; a leading digit is not legal in an
            // XML name, so the name is passed through EncodeName like program names are.
            return XmlConvert.EncodeName(string.Format("{0}_{1}",context.Level, context.ItemID));
        }
        /// <summary>
        /// Returns the "Document" element of the registry entry called name. It returns null when
        /// the registry is null, or when create is false and the entry or its "Document" is absent.
        /// With create true the loop calls SetXmlContent(name, null) and reads again, so it relies
        /// on that call leaving an entry GetXmlContent can return.
        /// </summary>
        private XElement FindOrCreateRoot(XmlRegistry registry, string name, bool create)
        {
            if (registry != null)
            {
                XElement result = null;
                while (null == result)
                {
                    result = registry.GetXmlContent(name);
                    if (null == result)
                    {
                        if (!create)
                            break;
                        registry.SetXmlContent(name, null);
                    }
                }
                return FindOrCreateChild(result, "Document", create);
            }
            return null;
        }
        /// <summary>
        /// Same find-or-add loop one level down: it adds an empty child first when create is true.
        /// A null or empty name, or a null parent, gives null, which callers treat as nothing
        /// stored.
        /// </summary>
        private XElement FindOrCreateChild(XElement parent, string name, bool create)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            if (parent != null)
            {
                XElement result = null;
                while (null == result)
                {
                    result = parent.Element(name);
                    if (null == result)
                    {
                        if (!create)
                            break;
                        parent.Add(new XElement(name));
                    }
                }
                return result;
            }
            return null;
        }
        /// <summary>
        /// Maps a tree item to the program that owns its settings: the item itself if it is a POU,
        /// or the Program of a SubItem_POU. Anything else gives null, and the callers then stop.
        /// </summary>
        private IECObjectPOU ProgramFromItem(IItemBase item)
        {
            IECObjectPOU result = item as IECObjectPOU;
            if (null == result)
            {
                if (item is SubItem_POU subItem_POU)
                    result = subItem_POU.Program;
            }
            return result;
        }
        /// <summary>
        /// Only user settings are written, and only for an ItemViewControl whose settings carry an
        /// IXmlSerializable. Missing elements are created on the way down, so the first save builds
        /// the whole path.
        /// </summary>
        public override void Serialize(XmlRegistry registry, IDocumentControl document, bool userSettings)
        {
            if (userSettings)
            {
                string text = GenerateHibernationIdFor(document);
                if (userSettings & !string.IsNullOrEmpty(text))
                {
                    XElement element = FindOrCreateRoot(registry, text, true);
                    if (element != null)
                    {
                        ItemViewControl itemViewControl = document as ItemViewControl;
                        if (document.Settings is IDocumentControlSettings documentControlSettings)
                        {
                            if (documentControlSettings.UserSettings is IXmlSerializable xmlSerializable && itemViewControl != null)
                            {
                                XElement element2 = FindOrCreateChild(element, ProgramNameFromEditor(document), true);
                                if (element2 != null)
                                {
                                    XElement xElement = xmlSerializable.ToXml("Document");
                                    // Without an SFC child context the settings belong to the
                                    // whole program. The old "Document" is removed before the new
                                    // one is added, so the element never holds two, and a null
                                    // ToXml result leaves none.
                                    if (itemViewControl.SFCChildContext == null)
                                    {
                                        element2.Element("Document")?.Remove();
                                        if (xElement != null)
                                            element2.Add(xElement);
                                        return;
                                    }
                                    // For an SFC child the settings sit one level deeper, under
                                    // the level and item id element. A null ToXml result removes
                                    // that child element entirely instead of leaving it empty.
                                    XElement element3 = FindOrCreateChild(element2, SfcChildNameFromEditor(itemViewControl.SFCChildContext), true);
                                    if (element3 != null)
                                    {
                                        if (xElement == null)
                                        {
                                            element3.Remove();
                                            return;
                                        }
                                        element3.Element("Document")?.Remove();
                                        element3.Add(xElement);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Mirrors Serialize with create false, so reading never adds elements. A missing registry
        /// entry, or an entry with no element for this program, passes null to FromXml. A missing
        /// SFC child or child "Document" means FromXml is not called at all.
        /// </summary>
        public override void Deserialize(XmlRegistry registry, IDocumentControl document, bool userSettings)
        {
            if (userSettings)
            {
                string text = GenerateHibernationIdFor(document);
                if (userSettings && !string.IsNullOrEmpty(text))
                {
                    XElement element = FindOrCreateRoot(registry, text, false);
                    if (element != null)
                    {
                        ItemViewControl itemViewControl = document as ItemViewControl;
                        if (document.Settings is IDocumentControlSettings documentControlSettings)
                        {
                            if (documentControlSettings.UserSettings is IXmlSerializable xmlSerializable && itemViewControl != null)
                            {
                                XElement element2 = FindOrCreateChild(element, ProgramNameFromEditor(document), false);
                                if (element2 != null)
                                {
                                    if (itemViewControl.SFCChildContext == null)
                                    {
                                        XElement element3 = element2.Element("Document");
                                        if (element3 != null)
                                            xmlSerializable.FromXml(element3);
                                    }
                                    else
                                    {
                                        XElement element4 = FindOrCreateChild(element2, SfcChildNameFromEditor(itemViewControl.SFCChildContext), false);
                                        XElement element5 = element4?.Element("Document");
                                        if (element5 != null)
                                            xmlSerializable.FromXml(element5);
                                    }
                                }
                                else
                                    xmlSerializable.FromXml(null);
                            }
                        }
                    }
                    else if (document.Settings is IDocumentControlSettings settings)
                        settings.UserSettings.FromXml(null);
                }
            }
        }
        /// <summary>
        /// Project items go to the base class. For a POU or POU sub-item, removing the program
        /// element drops its editor settings and all of its SFC child settings together. A missing
        /// entry or element makes this a no-op.
        /// </summary>
        public override void DeleteItemsContent(XmlRegistry registry, IItemBase item)
        {
            if (item is IProjectItem)
            {
                base.DeleteItemsContent(registry, item);
                return;
            }
            var pou = this.ProgramFromItem(item);
            if (pou == null)
                return;
            string name = base.GenerateHibernationIdFor(pou.Container.DisplayName);
            if (string.IsNullOrEmpty(name))
                return;
            XElement root = this.FindOrCreateRoot(registry, name, false);
            if (root == null)
                return;
            XElement child = this.FindOrCreateChild(root, XmlConvert.EncodeName(pou.ItemName), false);
            if (child == null)
                return;
            child.Remove();

        }
        /// <summary>
        /// Finds the program element as DeleteItemsContent does and renames it to the encoded new
        /// name. Its stored settings, SFC children included, then load under the new name.
        /// </summary>
        public override void RenameItemsContent(XmlRegistry registry, IItemBase item, string newName)
        {
            if (item is IProjectItem)
            {
                base.RenameItemsContent(registry, item, newName);
                return;
            }
            var pou = this.ProgramFromItem(item);
            if (pou == null)
                return;
            string name = base.GenerateHibernationIdFor(pou.Container.DisplayName);
            if (string.IsNullOrEmpty(name))
                return;
            XElement root = this.FindOrCreateRoot(registry, name, false);
            if (root == null)
                return;
            XElement child = this.FindOrCreateChild(root, XmlConvert.EncodeName(pou.ItemName), false);
            if (child == null)
                return;
            child.Name = XmlConvert.EncodeName(newName);

        }
    }
}
