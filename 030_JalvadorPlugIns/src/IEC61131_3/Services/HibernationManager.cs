/*
 * Tells the application which project items the plug-in's item view edits, and creates
 * ItemViewHibernation objects from saved XML, from an open ItemViewControl or from an item.
 * Descriptors qualify by type alone. The title, icon, text-editor and preview members return fixed
 * values.
 */
using System.Windows;
using Jalvador.PlugIns.IEC61131_3.Views;
using System.Xml.Linq;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;

namespace Jalvador.PlugIns.IEC61131_3.Services
{
    public class HibernationManager : IHibernationManager
    {
        public string EditorTitle { get { return Localizable.StrEditor; } }
        public ResourceKey EditorIconKey { get { return null; } }

        #region Class IHibernationManager
        /// <summary>
        /// Returns null when the XML did not yield a complete hibernation, so callers never receive
        /// partly restored content.
        /// </summary>
        public IHibernatedContent CreateHibernation(XElement element)
        {
            ItemViewHibernation content = new ItemViewHibernation(element);
            if (!content.IsComplete)
                return null;
            else
                return content;
        }

        /// <summary>
        /// Only ItemViewControl documents are handled. Any other control, null included, returns
        /// null, which matches IsHibernatorOf.
        /// </summary>
        public IHibernatedContent CreateHibernation(IDocumentControl parameter)
        {
            if (!(parameter is ItemViewControl))
                return null;
            else
                return new ItemViewHibernation(parameter as ItemViewControl);
        }

        /// <summary>
        /// Returns null unless HiberbationManangerExtensions.IsEditorFor accepts the item; args is
        /// not consulted.
        /// </summary>
        public IHibernatedContent CreateHibernation(IItemBase item, EditorOpenArgs args)
        {
            if (!HiberbationManangerExtensions.IsEditorFor(this, item))
                return null;
            else
                return new ItemViewHibernation(item);

        }

        public bool IsHibernatorOf(IDocumentControl doc)
        {
            return doc is ItemViewControl;
        }

        public bool IsDefaultEditorFor(IItemBase item, EditorOpenArgs args)
        {
            return HiberbationManangerExtensions.IsEditorFor(this, item);
        }

        /// <summary>
        /// True only for POUDescriptor, TaskDescriptor and LibraryDescriptor instances; null gives
        /// false.
        /// </summary>
        public bool IsEditorFor(IItemDescriptorBase item)
        {
            if ((item is POUDescriptor)
                || (item is TaskDescriptor)
                || (item is LibraryDescriptor))
                return true;
            else
                return false;
        }

        public bool IsTextEditor
        {
            get { return false; }
        }
        #endregion

        public IDocumentContentSerializer GetSerializer()
        {
            return ServiceManager.GetService<ItemViewContentSerializer>();
        }

        public IItemViewFactory ItemPreviewFactory
        {
            get { return null; }
        }
    }
}
