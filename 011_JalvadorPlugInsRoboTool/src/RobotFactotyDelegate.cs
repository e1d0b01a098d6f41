namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Creates the robot definition of one robot type from the controller's data (RobotStaticData's table).
    /// </summary>
    internal delegate RobotDef RobotFactotyDelegate(RoboDataProviderN.RobotDefExt data, ROBOT_DEFINITIONS_ContentModel context);
}
