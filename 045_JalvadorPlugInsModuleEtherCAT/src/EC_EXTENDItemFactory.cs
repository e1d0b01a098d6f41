using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.UI;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Registers the EC_EXTEND item type with the application: its descriptor, its guided and text
    /// editors (hibernation managers) and the style of its node in the project tree; "Copy to"
    /// offers text files as EC_EXTEND.
    /// </summary>
    internal class EC_EXTENDItemFactory : ItemFactoryBase
    {
        private const string _keyText = "EC_EXTEND_Text";
        private const string _keyGuided = "EC_EXTEND_Guided";

        private static readonly EC_EXTENDItemFactory _instance = new EC_EXTENDItemFactory();

        public static IFactoryBase Instance => _instance;

        private EC_EXTENDItemFactory() : base(new ItemDescriptor[] { EC_EXTENDItemDescriptor.Instance })
        {
        }

        protected override void OnRegister()
        {
            base.OnRegister();

            IApplication app = MPSingletons.App;
            RegistryProjectItemDescriptors.AddCopyToDescriptor(TextProjectItemBase.DefaultTextDescriptor, EC_EXTENDItemDescriptor.Instance);
            app.InstallComponent("App.ProjectItemHibernation", _keyText, Singleton<EC_EXTENDXmlTextEditorControl.HibernationManager>.Instance);
            app.InstallComponent("App.ProjectItemHibernation", _keyGuided, Singleton<EC_EXTENDGuidedEditorControl.HibernationManager>.Instance);
            app.InstallComponent("App.TreeViewItemStyle", EC_EXTENDItemDescriptor.Instance, new TreeViewItemStyleFactory(EC_EXTENDItemDescriptor.Instance, () => EtherCATResourceDictionary.StyleEC_EXTEND, () => EtherCATResourceDictionary.StyleEC_EXTEND_InPackage));
        }

        protected override void OnUnregister()
        {
            IApplication app = MPSingletons.App;
            app.UninstallComponent("App.ProjectItemHibernation", _keyGuided);
            app.UninstallComponent("App.ProjectItemHibernation", _keyText);
            app.UninstallComponent("App.TreeViewItemStyle", EC_EXTENDItemDescriptor.Instance);

            base.OnUnregister();
        }
    }
}
