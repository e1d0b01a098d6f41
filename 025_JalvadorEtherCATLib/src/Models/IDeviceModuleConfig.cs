namespace Jalvador.EtherCATLib.Models
{
    /// <summary>
    /// One module of a device configuration.
    /// </summary>
    public interface IDeviceModuleConfig
    {
        bool IsUsed { get; }

        bool Validate(out string errorMessage);
    }
}
