namespace Jalvador.RemoteDeviceLib.Models.PCEcat;

/// <summary>
/// EtherCAT states as WinECAT takes them for the master (SetProtocolMasterState: 1 = INIT, 2 = PreOp,
/// 4 = Safe OP, 8 = OP) and for a slave (EcatSetSlaveState). The gateway's NetworkState is an int, so
/// these are int constants it compares with.
/// </summary>
static class NetworkState
{
    public const int Initialise = 1;
    /// <summary>
    /// The EtherCAT AL state code of BOOT.
    /// </summary>
    public const int Bootstrap = 3;
}
