namespace Jalvador.EtherCATLib.Models
{
    /// <summary>
    /// A unit that gives the cycle time the distributed clock sync times are derived from.
    /// </summary>
    public interface ISyncUnit
    {
        uint CycleTime { get; }
    }
}
