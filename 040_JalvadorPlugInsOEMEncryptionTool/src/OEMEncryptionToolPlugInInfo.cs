/*
 * Describes the plug-in to the host: its name and description are resource keys, and a delegate
 * supplies the plug-in object only when the host asks for it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using Jalvador.PlugIns.OEMEncryptionTool.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.OEMEncryptionTool;

internal class OEMEncryptionToolPlugInInfo : PlugInInfoBase
{
    public OEMEncryptionToolPlugInInfo() : base(Localizable.ResourceManager, nameof(Localizable.PlugInFriendlyName), nameof(Localizable.PlugInDescription), () => OEMEncryptionTool.Instance)
    {
    }

    public override IEnumerable<Block>? Acknowledgements => null;
}
