using System.Windows;
using System.Xml.Linq;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.BinaryFileSupport.Views.BinaryItemEditor
{
    /// <summary>
    /// Opens binary items in the binary editor and reopens those that were open, by item name, in a
    /// later session.
    /// </summary>
    public class HibernationManager : IHibernationManager
    {
        private class Hibernated : IHibernatedContent
        {
            internal const string s_keyObj = "BinaryItem";
            private const string s_keyName = "Name";

            private string _name;

            internal Hibernated(string itemName)
            {
                _name = itemName;
            }

            internal Hibernated(XElement content)
            {
                FromXml(content);
            }

            public void FromXml(XElement node)
            {
                _name = node.GetAttributeValueOrDefault(s_keyName, string.Empty);
            }

            public XElement ToXml()
            {
                return new XElement(s_keyObj, new XAttribute(s_keyName, _name));
            }

            /// <summary>
            /// A missing item, or one the user may not view, closes the container.
            /// </summary>
            public IDocumentControl AwakeIn(IDocumentContainer container, bool activate)
            {
                var item = MPSingletons.MainWindow.Project.FindItemByName<BinaryItem>(_name);
                if (item == null || !item.Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanView))
                {
                    container.Close();
                    return null;
                }

                var editor = new BinaryItemEditorControl(item, container);
                container.Content = editor;
                container.Title = item.DisplayName;
                container.DataContext = item;
                if (activate)
                    container.Activate();
                else
                    container.Install();
                return editor;
            }

            public bool Match(IHibernatedContent obj, out bool completeMatch)
            {
                completeMatch = obj is Hibernated other && other._name == _name;
                return completeMatch;
            }
        }

        public string EditorTitle => SharedLibrary.Properties.Localizable.StrBinaryFile;

        public ResourceKey EditorIconKey => SharedLibrary.Themes.IconSet.BinaryItem;

        public IHibernatedContent CreateHibernation(XElement element)
        {
            return new Hibernated(element);
        }

        public IHibernatedContent CreateHibernation(IDocumentControl parameter)
        {
            return parameter is BinaryItemEditorControl editor ? new Hibernated(editor.Item.ItemName) : null;
        }

        public IHibernatedContent CreateHibernation(IItemBase item, EditorOpenArgs args)
        {
            return this.IsEditorFor(item) ? new Hibernated(item.ItemName) : null;
        }

        public bool IsHibernatorOf(IDocumentControl doc)
        {
            return doc is BinaryItemEditorControl;
        }

        public bool IsDefaultEditorFor(IItemBase item, EditorOpenArgs args)
        {
            return this.IsEditorFor(item);
        }

        public bool IsEditorFor(IItemDescriptorBase item)
        {
            return item is BinaryItemDescriptor;
        }

        public bool IsTextEditor => false;

        public IDocumentContentSerializer GetSerializer()
        {
            return null;
        }

        public IItemViewFactory ItemPreviewFactory => null;
    }
}
