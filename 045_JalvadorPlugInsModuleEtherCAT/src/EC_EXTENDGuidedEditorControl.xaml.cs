/*
 * Registers the guided editor with the host's hibernation system. A singleton manager names the
 * editor and its icon and claims every item whose descriptor is an EC_EXTENDItemDescriptor. It
 * creates Hibernated states from XML, from a live control or from an item with open arguments, and
 * it supplies a serializer keyed by the same element name that Hibernated.ToXml writes.
 */
using System.Windows.Controls;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary.XmlContentModel;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
  using System.Xml.Linq;

  public partial class EC_EXTENDGuidedEditorControl
  {
    public class HibernationManager : Singleton<HibernationManager>, IHibernationManager
    {
      /// <summary>
      /// Element name shared by Hibernated.ToXml and the serializer below.
      /// </summary>
      public const string ItemTypeKey = "EC_EXTEND_Guided";

      #region 1_IHibernationManager
      public string EditorTitle
      {
        get { return Jalvador.SharedLibrary.Properties.Localizable.StrGuidedEditor; }
      }

      public System.Windows.ResourceKey EditorIconKey
      {
        get { return IconSet.ProgramEC_EXTEND; }
      }

      public IHibernatedContent CreateHibernation(XElement element)
      {
        return new Hibernated(element);
      }

      public IHibernatedContent CreateHibernation(IDocumentControl parameter)
      {
        // Returns null for controls of any other type, so this manager hibernates only guided
        // editors.
        return parameter is EC_EXTENDGuidedEditorControl ? new Hibernated(parameter as EC_EXTENDGuidedEditorControl) : null;
      }

      public IHibernatedContent CreateHibernation(IItemBase item, EditorOpenArgs args)
      {
        return this.IsEditorFor(item) ? new Hibernated(item, args) : null;
      }

      public bool IsHibernatorOf(IDocumentControl doc)
      {
        return doc is EC_EXTENDGuidedEditorControl;
      }

      public bool IsDefaultEditorFor(IItemBase item, EditorOpenArgs args)
      {
        // The guided editor is the default for every item this manager edits, whatever the open
        // arguments.
        return this.IsEditorFor(item);
      }

      public bool IsEditorFor(IItemDescriptorBase item)
      {
        return item is EC_EXTENDItemDescriptor;
      }

      public bool IsTextEditor
      {
        get { return false; }
      }

      public IDocumentContentSerializer GetSerializer()
      {
        return Singleton<Serializer>.Instance;
      }

      public IItemViewFactory ItemPreviewFactory
      {
        get { return null; }
      }

      #endregion 1_IHibernationManager

      #region Serializer
      // 0_Serialization
      class Serializer : DocumentContentSerializerBase
      {
        /// <summary>
        /// The base serializer is keyed by ItemTypeKey, so serialized states and Hibernated.ToXml
        /// use one name.
        /// </summary>
        public Serializer()
          : base(HibernationManager.ItemTypeKey)
        {
        }
      }
      #endregion Serializer

    }
  }
}
