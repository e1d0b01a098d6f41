/*
 * Describes the plug-in to the host by passing resource keys for its friendly name and
 * description, resolved through Localizable's resource manager, and an instance creator that
 * returns MSBusPlugIn.Instance. No acknowledgements are supplied.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;

namespace Jalvador.PlugIns.JalraZo
{
    using BaseLib;
    using Properties;
    using SharedLibrary;

    class PanasonicRTEXPlugInInfo : PlugInInfoBase
    {
        public PanasonicRTEXPlugInInfo()
            : base(
                Localizable.ResourceManager,
                nameof(Localizable.PlugInFriendlyName),
                nameof(Localizable.PlugInDescription),
                instanceCreator: () => MSBusPlugIn.Instance)
        {

        }

        public override IEnumerable<Block> Acknowledgements {get{return null;}}
    }
}
