namespace Jalvador.EtherCATLib.Interfaces
{
    /// <summary>
    /// Converts a device between its model and the EC_EXTEND profile data.
    /// </summary>
    public interface IDeviceProfileGenerator
    {
    }
}
