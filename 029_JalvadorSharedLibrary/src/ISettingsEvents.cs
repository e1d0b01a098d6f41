namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Optional feature: visitor events for each page implementing this interface
    /// </summary>
    public interface ISettingsEvents
    {
        void OnSettingsReloaded();
    }
}
