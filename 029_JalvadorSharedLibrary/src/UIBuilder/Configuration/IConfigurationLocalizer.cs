namespace Jalvador.SharedLibrary.UIBuilder.Configuration
{
    /// <summary>
    /// Configuration localizer interface declaration.
    /// </summary>
    /// <typeparam name="T">Configuration type to be localized.</typeparam>
    public interface IConfigurationLocalizer<T>
    {
        /// <summary>
        /// Translates configuration titles.
        /// </summary>
        /// <param name="configuration">Configuration to be localized.</param>
        void Localize(T configuration);
    }
}
