/*
 * Registers the CamGen plug-in. CamGenPlugInInfo supplies its localized name and description, its
 * settings page, its view settings and one dependent assembly. It points at CamGenTool.Instance, a
 * single static PlugInBase that bundles the theme dictionary and three factories.
 */
using Jalvador.PlugIns.CamGenTool.Themes;
using Jalvador.ProfilesLib.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.UI;
using System.Collections.Generic;
using System.Windows;

namespace Jalvador.PlugIns.CamGenTool
{
    class CamGenPlugInInfo : PlugInInfoBase
    {
        /// <summary>
        /// Declares the assembly that contains CurveType as a dependency of this plug-in.
        /// </summary>
        static AssemblyInfo[] s_dependantAssemblies = new AssemblyInfo[] 
        {
            new AssemblyInfo(typeof(Jalvador.ProfilesLib.Models.CurveType), true),
        };

        public override IEnumerable<AssemblyInfo> DependantAssemblies => s_dependantAssemblies;
        public override IEnumerable<System.Windows.Documents.Block> Acknowledgements => null;

        /// <summary>
        /// Name and description are passed as resource key names resolved through the
        /// ResourceManager; the instance is supplied as a delegate.
        /// </summary>
        public CamGenPlugInInfo()
            : base(Properties.Localizable.ResourceManager,
                nameof(Properties.Localizable.PlugInFriendlyName),
                nameof(Properties.Localizable.PlugInDescription),
                () => CamGenTool.Instance,
                typeof(PageSettingsCamGen), ViewSettings.Default)
        {

        }
    }

    static class CamGenTool
    {
        /// <summary>
        /// Built once, when the static class is first used, and shared by every caller of Instance.
        /// </summary>
        private static PlugInBase _instance = new PlugInBase(
            new ResourceDictionary[] { Theme.Instance },
            new IFactoryBase[]
            {
                CamGenControl.Factory,
                CamGenItemFactory.Instance,
                new TreeViewItemStyleFactory(CamGenItemDescriptor.Instance, () => CamGenResourceDictionary.CamTreeViewItemStyle, () => CamGenResourceDictionary.CamTreeViewItemStyleInPackage)
            }
            );

        public static PlugInBase Instance => _instance;
    }
}
