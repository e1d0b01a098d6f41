using System.Configuration;

namespace Jalvador.SharedLibrary.Properties
{
    /// <summary>
    /// Exposes the library's internal Settings singleton to code outside this assembly (the
    /// program upgrades it with its own settings).
    /// </summary>
    public static class SharedLibrarySettingsExposer
    {
        public static ApplicationSettingsBase Default => Settings.Default;
    }
}
