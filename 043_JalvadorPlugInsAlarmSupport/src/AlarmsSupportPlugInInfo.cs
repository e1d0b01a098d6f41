/*
 * Describes the alarm-support plug-in to the host: its localized name and description keys, how to
 * get its single instance, and its settings.
 */
using System.Collections.Generic;
using System.Windows.Documents;
using Jalvador.BaseLib;
using Jalvador.PlugIns.AlarmSupport.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.AlarmSupport
{
    /// <summary>
    /// Acknowledgements is always null. The instance creator returns the shared Singleton instance
    /// of the plug-in rather than a new one.
    /// </summary>
    public class AlarmsSupportPlugInInfo : PlugInInfoBase
    {
        #region Overrides

        // <inheritdoc/> 
        public override IEnumerable<Block> Acknowledgements => null;

        #endregion Overrides

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmsSupportPlugInInfo"/> class.
        /// </summary>
        public AlarmsSupportPlugInInfo()
            : base(resourceManager: Localizable.ResourceManager,
                   friendlyNameID: nameof(AlarmSupport.Properties.Localizable.PlugInFriendlyName),
                   descriptionID: nameof(AlarmSupport.Properties.Localizable.PlugInDescription),
                   instanceCreator: () => Singleton<AlarmsSupportPlugIn>.Instance,
                   optionalParams: new object[] {Settings.Default})
        {
        }
    }
}
