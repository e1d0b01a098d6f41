/*
 * Defines the alarm-support plug-in, which registers its theme resources and its factories with
 * the base plug-in. It also provides a static check of a controller's firmware version against a
 * fixed minimum.
 */
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.PlugIns.AlarmSupport.Themes;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.UI;

namespace Jalvador.PlugIns.AlarmSupport 
{
    internal class AlarmsSupportPlugIn : PlugInBase
    {
        /// <summary>
        /// The minimum is compared as a double. For example, 2.0327 is too low, while 2.0328 and
        /// anything above pass.
        /// </summary>
        private const double _minFWVersion = 2.0328;

        /// <summary>
        /// The style factory receives lambdas, so each tree view item style is read only when the
        /// factory asks for it. It is chosen by whether the item is shown normally or embedded.
        /// </summary>
        public AlarmsSupportPlugIn()
            : base(resourceDictionaries
                       : new ResourceDictionary[] {Theme.Instance},
                   factories: new IFactoryBase[]
                              {
                                  Singleton<AlarmItemFactory>.Instance,
                                  new TreeViewItemStyleFactory(AlarmItemFactory.ItemDescriptor,
                                                               normal: () => AlarmsItemResourceDictionary.AlarmsTreeViewItemStyle,
                                                               embedded:() =>AlarmsItemResourceDictionary.AlarmTreeViewItemStyleInPackage)
                              })
        {
           
        }

        //--------------------------------------


        /// <summary>
        /// Validates the firmware compatibility.
        /// </summary>
        /// <param name="controller">The Controller to check.</param>
        /// <returns>
        /// localized error message if insufficient, null otherwise.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">when controller parameter is null</exception>
        public static string CheckFirmwareCompatibility(IController controller)
        {
            if (controller == null)
            {
                throw new System.ArgumentNullException(nameof(controller));
            }

            // The controller's firmware version, read once for both the comparison and the
            // message.
            double fwVersion = controller.FirmwareVersion;

            // For example, with version 2.01 the result is the localized message formatted with
            // 2.01 and 2.0328. Any version at or above the minimum returns null.
            if ( fwVersion < _minFWVersion )
            {
                return string.Format(AlarmSupport.Properties.Localizable.ErrIncompatibleFirmwareVersion0TooLow1,
                                     fwVersion,
                                     _minFWVersion);
            }

            return null;
        }

    }
}
