/*
 * Registers the tag file export menu item under the project menu, built from the shared resource
 * dictionary.
 */
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.TagFileSupport
{
	internal class TagFileSupportMenuFactory : UIFactory
	{
		public TagFileSupportMenuFactory()
			: base()
		{
			AddUICreator("MainWindow.Menu.Project", "TagFileExportMenu",
				() => TagFileResourceDictionary.Instance["miTagFileExport"]);
		}

		protected override void OnRegister()
		{
			base.OnRegister();
		}
	}
}
