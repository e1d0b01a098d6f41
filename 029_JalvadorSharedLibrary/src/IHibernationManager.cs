using System.Windows;
using System.Xml.Linq;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Handles hibernation duties for hosting item
    /// </summary>
    public interface IHibernationManager
    {
        /// <summary>
        /// Title and icon for editors this manager produces.
        /// </summary>
        string EditorTitle { get; }
        ResourceKey EditorIconKey { get; }

        /// <summary>
        /// Restores a hibernation from saved XML.
        /// </summary>
        IHibernatedContent CreateHibernation(XElement element);

        /// <summary>
        /// Captures a hibernation from an open editor.
        /// </summary>
        IHibernatedContent CreateHibernation(IDocumentControl item);

        /// <summary>
        /// Creates hibernated content from item
        /// </summary>
        /// <param name="item">Item of interest</param>
        /// <param name="args">Editor open arguments</param>
        /// <returns>Instance of existing hibernated content or <see langword="null"/>.</returns>
        IHibernatedContent CreateHibernation(IItemBase item, EditorOpenArgs args);

        /// <summary>
        /// True when doc was produced by this manager.
        /// </summary>
        bool IsHibernatorOf(IDocumentControl doc);

        /// <summary>
        /// Determines whether editor defined by the manager should be default for an item
        /// </summary>
        /// <param name="item">The item for which to determine default editor</param>
        /// <param name="args">Editor open arguments</param>
        /// <returns>Whether the edito is a default one for an item or not</returns>
        bool IsDefaultEditorFor(IItemBase item, EditorOpenArgs args);

        /// <summary>
        /// Determines whether manager can create hibernated content for the item
        /// </summary>
        /// <param name="item">Item we're interested if can create hibernated content for</param>
        /// <returns>Whether the editor is defined such that hibernated content can be created or not</returns>
        bool IsEditorFor(IItemDescriptorBase item);

        /// <summary>
        /// Gets a value when the item is a text editor
        /// </summary>
        bool IsTextEditor { get; }

        /// <summary>
        /// Serializer for this editor's settings.
        /// </summary>
        IDocumentContentSerializer GetSerializer();

        /// <summary>
        /// Gets an image that represents an item open in this editor type
        /// </summary>
        IItemViewFactory ItemPreviewFactory { get; }
    }
}
