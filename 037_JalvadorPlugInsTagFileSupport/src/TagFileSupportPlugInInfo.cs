/*
 * Describes the tag file plug-in by its localized name and description, and supplies a factory for
 * its single plug-in object.
 */
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.PlugIns.TagFileSupport.Themes;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.TagFileSupport.Properties;

namespace Jalvador.PlugIns.TagFileSupport
{
	internal class TagFileSupportPlugInInfo : PlugInInfoBase
	{
		public TagFileSupportPlugInInfo()
			: base(Localizable.ResourceManager, "FriendlyName", "DescriptionID", () => TagFileSupportPlugInAccessor.Instance)
		{
		}

		public override System.Collections.Generic.IEnumerable<System.Windows.Documents.Block> Acknowledgements => null;
	}

	internal static class TagFileSupportPlugInAccessor
	{
		private static PlugInBase _plugin;

		public static PlugInBase Instance => _plugin;

		/// <summary>
		/// The static constructor builds the plug-in once, bundling the theme resources with the
		/// menu factory singleton.
		/// </summary>
		static TagFileSupportPlugInAccessor()
		{
			_plugin = new PlugInBase(new ResourceDictionary[] { Theme.Instance },
				new IFactoryBase[] { Singleton<TagFileSupportMenuFactory>.Instance });
		}
	}
}
