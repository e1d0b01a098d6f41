namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Creates a new calibration page of one robot type (RobotStaticData's table).
    /// </summary>
    internal delegate RobotDefPage RobotCalibrationUIFactotyDelegate();
}
