/*
 * Handler for functionality configuration changes, taking FunctionalityConfigurationEventArgs.
 */
namespace Jalvador.SharedLibrary
{
    public delegate void FunctionalityConfigurationChange(object sender, FunctionalityConfigurationEventArgs e);
}
