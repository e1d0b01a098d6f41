/*
 * A singleton factory that registers the robot definitions descriptor with the application. On
 * register, it links the default text descriptor to this descriptor and installs a hibernation
 * manager and a tree-view style factory. On unregister, it removes both components under the same
 * keys before the base step runs.
 */
using Jalvador.CommunicationsLibrary;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.UI;

namespace Jalvador.PlugIns.RoboTool
{
    internal class ROBOT_DEFINITIONS_ProjectItemFactory : ItemFactoryBase
    {
        private static ROBOT_DEFINITIONS_ProjectItemFactory _instance = new ROBOT_DEFINITIONS_ProjectItemFactory();

        private ROBOT_DEFINITIONS_ProjectItemFactory() : base(new ItemDescriptor[] { ROBOT_DEFINITIONS_ProjectItemDescriptor.Instance })
        {

        }

        public static IFactoryBase Instance => _instance;

        protected override void OnRegister()
        {
            base.OnRegister();

            var app = MPSingletons.App;

            // DefaultTextDescriptor is null here if no matching descriptor was registered when the
            // descriptor type was first used.
            RegistryProjectItemDescriptors.AddCopyToDescriptor(ROBOT_DEFINITIONS_ProjectItemDescriptor.DefaultTextDescriptor, ROBOT_DEFINITIONS_ProjectItemDescriptor.Instance);

            app.InstallComponent("App.ProjectItemHibernation", "ROBOT_DEFINITIONS_Guided", ROBOT_DEFINITIONS_GuidedEditorControl.HibernationManager.Instance);

            // The lambdas defer reading the normal and in-package styles until the style factory
            // asks for them.
            app.InstallComponent("App.TreeViewItemStyle", ROBOT_DEFINITIONS_ProjectItemDescriptor.Instance, new TreeViewItemStyleFactory(ROBOT_DEFINITIONS_ProjectItemDescriptor.Instance,
                                                                                                                                                () => ROBOT_DEFINITIONS_ResourceDictionary.StyleROBOT_DEFINITION,
                                                                                                                                                () => ROBOT_DEFINITIONS_ResourceDictionary.StyleROBOT_DEFINITION_InPackage));
        }

        protected override void OnUnregister()
        {
            var app = MPSingletons.App;

            // Uses the same keys as OnRegister, and runs before base.OnUnregister, the reverse of
            // the register order.
            app.UninstallComponent("App.ProjectItemHibernation", "ROBOT_DEFINITIONS_Guided");
            app.UninstallComponent("App.TreeViewItemStyle", ROBOT_DEFINITIONS_ProjectItemDescriptor.Instance);

            base.OnUnregister();
        }
    }
}
