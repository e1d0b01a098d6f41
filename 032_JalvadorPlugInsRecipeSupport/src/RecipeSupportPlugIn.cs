/*
 * Declares the recipe plug-in and its info entry. The plug-in gives its base its theme, the recipe
 * item factory singleton and a tree-view style factory with a normal and an in-package style. It
 * also offers a firmware check. The info class supplies resource keys for the name and
 * description, a getter for the plug-in singleton and the settings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.PlugIns.RecipeSupport.Properties;
using Jalvador.PlugIns.RecipeSupport.Themes;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.UI;
using RTM = Jalvador.PlugIns.RecipeSupport.Properties.Localizable;

namespace Jalvador.PlugIns.RecipeSupport
{
    class RecipeSupportPlugIn : PlugInBase
    {
        const double _minFWVersion = 2.0316;

        public RecipeSupportPlugIn()
            : base(new ResourceDictionary[] { Theme.Instance }, Singleton<RecipeItemFactory>.Instance,
                    new TreeViewItemStyleFactory(RecipeItemFactory._recipeItemDescriptor,
                        () => RecipeItemResourceDictionary.RecipeTreeViewItemStyle,
                        () => RecipeItemResourceDictionary.RecipeTreeViewItemStyleInPackage)
                  )
        { }

        /// <summary>
        /// Throws for a null controller, returns null when the firmware version is at least 2.0316,
        /// and otherwise returns a message naming both versions; for example firmware 2.03 is too
        /// low.
        /// </summary>
        public static string CheckFirmwareCompatibility(IController controller)
        {
            if (controller == null)
                throw new ArgumentNullException("controller");

            var fwVersion = controller.FirmwareVersion;
            if (fwVersion < _minFWVersion)
                return string.Format(RTM.ErrIncompatibleFirmwareVersion0TooLow1, fwVersion, _minFWVersion);

            return null;
        }
    }

    public class RecipeSupportPlugInInfo : PlugInInfoBase
    {
        public override IEnumerable<System.Windows.Documents.Block> Acknowledgements => null;

        public RecipeSupportPlugInInfo()
            : base(RTM.ResourceManager,
                "PlugInFriendlyName", "PlugInDescription",
                () => Singleton<RecipeSupportPlugIn>.Instance,
                Settings.Default)
        { }
    }
}
