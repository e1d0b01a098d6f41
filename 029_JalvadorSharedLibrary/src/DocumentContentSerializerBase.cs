/*
 * Saves and restores a document's user or project settings in an XmlRegistry under a key built
 * from a fixed prefix, the serializer's hibernation key and the project item's display name. The
 * project item comes from the document container's DataContext. When no item or name is found, the
 * key is empty and every operation does nothing. Rename moves the stored entry to the key for the
 * new name, and delete drops it.
 */
using System.Xml.Linq;

namespace Jalvador.SharedLibrary
{

  public class DocumentContentSerializerBase : IDocumentContentSerializer
  {
    #region Constructors

    public DocumentContentSerializerBase(string hibernationKey)
    {
      _hibernationKey = hibernationKey;
    }

    #endregion Constructors

    #region Private Attributes

    public const string _keyDocument = "Document";

    private readonly string _hibernationKey;

    #endregion Private Attributes

    #region Methods

    /// <summary>
    /// Resolves the project item through the document's container DataContext; a missing container,
    /// or a DataContext that is not an IProjectItem, gives an empty id.
    /// </summary>
    protected virtual string GenerateHibernationIdFor(IDocumentControl content)
    {
      if (content != null && content.Container != null)
      {
        IProjectItem item = content.Container.DataContext as IProjectItem;
        if (item != null)
          return GenerateHibernationIdFor(item);
      }
      return string.Empty;
    }

    private string GenerateHibernationIdFor(IProjectItem item)
    {
      if (item != null)
        return GenerateHibernationIdFor(item.DisplayName);
      return string.Empty;
    }

    protected string GenerateHibernationIdFor(string itemName)
    {
      // Example: hibernation key "Editor" and item name "Main" give "Document_Editor_Main".
      if (!string.IsNullOrEmpty(itemName))
        return $"{_keyDocument}_{_hibernationKey}_{itemName}";
      return string.Empty;
    }

    #endregion Methods

    #region IDocumentContentSerializer Members

    public virtual void Serialize(XmlRegistry registry, IDocumentControl document, bool userSettings)
    {
      var hibernationId = GenerateHibernationIdFor(document);
      if (!string.IsNullOrEmpty(hibernationId) && registry != null && document.Settings != null)
      {
        // userSettings picks which settings object is written; both choices are stored under the
        // same id.
        var serializable = userSettings ? document.Settings.UserSettings : document.Settings.ProjectSettings;
        if (serializable != null)
        {
          var content = serializable.ToXml(_keyDocument);
          // A null XML result means there is nothing to keep, so any older entry for this id is
          // removed rather than left in the registry.
          if (content != null)
            registry.SetXmlContent(hibernationId, content);
          else
            registry.RemoveXmlContent(hibernationId);
        }
      }
    }

    public virtual void Deserialize(XmlRegistry registry, IDocumentControl document, bool userSettings)
    {
      var hibernationId = GenerateHibernationIdFor(document);
      if (!string.IsNullOrEmpty(hibernationId))
      {
        // Settings stay untouched when the registry holds nothing for the id.
        XElement content = registry.GetXmlContent(hibernationId);
        if (content != null)
        {
          XElement root = content.Element(_keyDocument);
          // User settings with no stored Document get FromXml(null), which sets their defaults.
          if ((root != null || userSettings) && document.Settings != null)
          {
            var serializable = userSettings ? document.Settings.UserSettings : document.Settings.ProjectSettings;
            if (serializable != null)
              serializable.FromXml(root);
          }
        }
      }
    }

    public virtual void RenameItemsContent(XmlRegistry registry, IItemBase item, string newName)
    {
      // The old id is built from the item's current DisplayName, so this has to run before the
      // item takes the new name.
      string oldId = GenerateHibernationIdFor(item as IProjectItem);
      if (!string.IsNullOrEmpty(oldId))
      {
        XElement content = registry.GetXmlContent(oldId);
        if (content != null)
        {
          XElement root = content.Element(_keyDocument);
          registry.RemoveXmlContent(oldId);
          var newId = GenerateHibernationIdFor(newName);
          // Only the Document child of the old entry is stored under the new id.
          registry.SetXmlContent(newId, root);
        }
      }
    }

    public virtual void DeleteItemsContent(XmlRegistry registry, IItemBase item)
    {
      string oldId = GenerateHibernationIdFor(item as IProjectItem);
      if (!string.IsNullOrEmpty(oldId) && registry.GetXmlContent(oldId) != null)
        registry.RemoveXmlContent(oldId);
    }

    #endregion IDocumentContentSerializer Members

  }

}
