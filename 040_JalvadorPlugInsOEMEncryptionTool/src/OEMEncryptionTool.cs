/*
 * Builds one plug-in object when the type is first used, from this plug-in's theme and the shared
 * wizard factory, and exposes it through Instance.
 */
using System.Windows;
using Jalvador.PlugIns.OEMEncryptionTool.Themes;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.OEMEncryptionTool;

internal static class OEMEncryptionTool
{
    private static PlugInBase _instance =
        new(new ResourceDictionary[] { Theme.Instance },
            Singleton<OEMEncryptionWizard>.Instance);

    // Property added to expose the _instance member
    public static PlugInBase Instance
    {
        get { return _instance; }
    }
}
