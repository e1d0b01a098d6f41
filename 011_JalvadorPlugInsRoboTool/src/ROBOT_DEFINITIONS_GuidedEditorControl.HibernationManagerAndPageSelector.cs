/*
 * Lets the guided robot definition editor be saved and restored across restarts, and picks the
 * page templates its views use. The singleton HibernationManager builds a Hibernated record in one
 * of three ways: from saved XML, from an open guided editor control, or from an item plus open
 * arguments. It also answers whether it owns a given editor or item, and supplies a serializer
 * keyed by ItemTypeKey. Page templates are chosen by the runtime type of each bound item.
 */
using System.Linq;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.Themes;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.RoboTool
{
    // HIBERNATION MANAGER =============================================================================

    public partial class ROBOT_DEFINITIONS_GuidedEditorControl
    {
        #region HibernationManager

        /// <summary>
        /// Our Hibernation manager
        /// </summary>
        public class HibernationManager : Singleton<HibernationManager>, IHibernationManager
        {
            // Key used to communicate to the project manager so he knows what
            // ProjectItemBase type our IHibernatedContent type goes with
            public const string ItemTypeKey = "ROBOT_DEFINITIONS_Guided";

            public string EditorTitle { get { return Localizable.StrGuidedEditor; } }

            public ResourceKey EditorIconKey { get { return IconSet.EditGridMode; } }

            #region Implementation of IHibernationManager

            public IHibernatedContent CreateHibernation(XElement element)
            {
                return new Hibernated(element);
            }

            public IHibernatedContent CreateHibernation(IDocumentControl parameter)
            {
                // Any other kind of document control gets null, so this manager only hibernates
                // guided editors.
                if (!(parameter is ROBOT_DEFINITIONS_GuidedEditorControl))
                    return null;
                return new Hibernated(parameter as ROBOT_DEFINITIONS_GuidedEditorControl);
            }

            public IHibernatedContent CreateHibernation(IItemBase item, EditorOpenArgs args)
            {
                // Items that IsEditorFor rejects get null, so no hibernated record is created for
                // them.
                if (!((IHibernationManager)this).IsEditorFor(item))
                    return null;

                return new Hibernated(item, args);
            }

            public bool IsHibernatorOf(IDocumentControl doc)
            {
                // Hibernated.AwakeIn uses this to tell whether a document already open for the
                // item is this guided editor or a different editor.
                return doc is ROBOT_DEFINITIONS_GuidedEditorControl;
            }

            public bool IsDefaultEditorFor(IItemBase item, EditorOpenArgs args)
            {
                // A request for the text purpose returns false, so the text editor handles the
                // item. A null args skips this check and falls through to the type test.
                if (args != null && args.DesiredPurpose == EditorOpenArgs.Purpose.Text)
                    return false;

                return ((IHibernationManager)this).IsEditorFor(item);
            }

            public bool IsEditorFor(IItemDescriptorBase item)
            {
                // True only for a ROBOT_DEFINITIONS_ProjectItemDescriptor instance.
                return item is ROBOT_DEFINITIONS_ProjectItemDescriptor;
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

            #endregion

            #region Helper Classes
            /// <summary>
            /// Serializes and de-serializes content so we can hibernate and awaken open document editors after restart
            /// </summary>
            private class Serializer : DocumentContentSerializerBase
            {
                /// <summary>
                /// The key is the same string that Hibernated.ToXml uses as its element name.
                /// </summary>
                public Serializer() : base(ItemTypeKey) { }
            }
            #endregion

        }
        #endregion
        // PAGE TEMPLATE SELECTOR ===========================================================================

        #region RobotPageTemplateSelector Class

        /// <summary>
        /// Template selector used by the robot definition pages items control
        /// </summary>
        public static DataTemplateSelector PhysicalSettingsPageTemplateSelector = new RobotPageTemplateSelector();

        /// <summary>
        /// Selects the page template from the resources keyed by the item type
        /// </summary>
        private class RobotPageTemplateSelector : DataTemplateSelector
        {
            public override DataTemplate SelectTemplate(object item, DependencyObject container)
            {
                FrameworkElement host = container as FrameworkElement;
                // When the host or the item is missing, this selector chooses no template.
                if (host == null || item == null)
                    return null;

                // The lookup key is the exact runtime type, so an item of a derived type does not
                // match a template keyed by its base type. A type with no matching resource gets
                // null.
                return host.TryFindResource(item.GetType()) as DataTemplate;
            }
        }
        #endregion
    }
}
