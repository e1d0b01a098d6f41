namespace Jalvador.SharedLibrary.UIBuilder.Configuration
{
    /// <summary>
    /// Implements interface for UISetup configuration version provider.
    /// </summary>
    public interface IUISetupConfigurationVersionProvider
    {
        /// <summary>
        /// Configuration version.
        /// </summary>
        double Version { get; }
    }
}
