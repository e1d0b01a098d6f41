namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Creates the physical settings view model of one robot type for its robot view model (RobotStaticData's table).
    /// </summary>
    internal delegate PhysicalSettingsVM RobotPhysicalVMFactotyDelegate(RobotVM parentVM);
}
