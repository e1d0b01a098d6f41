/*
 * Registers the CAM library item type with the host by handing the base factory
 * CamGenItemDescriptor's singleton. Registration also installs the CamGen hibernation manager and
 * the CamGen help file, both under the key "CamGen".
 */
namespace Jalvador.PlugIns.CamGenTool {
	using BaseLib;
	using static CamGenEditor;
	using SharedLibrary;
	using SharedLibrary.Help;

	public class CamGenItemFactory : ItemFactoryBase
	{
		#region Singleton Implementation
		private static CamGenItemFactory _instance = new CamGenItemFactory();
		public static IFactoryBase Instance { get { return _instance; } }
		#endregion

		CamGenItemFactory() : base(new ItemDescriptor[] { CamGenItemDescriptor.Instance }) { }

		/// <summary>
		/// Base registration runs before the extra components are installed.
		/// </summary>
		protected override void OnRegister() {
			base.OnRegister();
			((IComponentHost)MPSingletons.App).InstallComponent("App.ProjectItemHibernation", "CamGen", Singleton<CamGenEditor.HibernationManager>.Instance);

			// register .chm File
			HelpRegistry.Instance.RegisterHelpFile("CamGen", 0, DisplayHelp.LocateHelpFile(typeof(CamGenPlugInInfo), "CamGen_MP.chm"), new string[] { "tpl" });
		}

		protected override void OnUnregister() {
			((IComponentHost)MPSingletons.App).UninstallComponent("App.ProjectItemHibernation", "CamGen");

			// unregister .chm File
			HelpRegistry.Instance.UnregisterHelpFile("CamGen");

			// The extra components are removed before base unregistration, which reverses the
			// order used in OnRegister.
			base.OnUnregister();
		}
	}
}
