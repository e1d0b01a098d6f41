/*
 * Plain data holder describing one network adapter: identifiers, display text, MAC address, index
 * and up state.
 */
namespace Jalvador.RemoteDeviceLib.Models.PCEcat;

public class PCEcatAdapter
{
    public string Id { get; set; }

    public string DisplayName { get; set; }

    public string Description { get; set; }

    public string MacAddress { get; set; }

    public int Index { get; set; }
            
    public bool Up { get; set; }
}
