/*
 * Settings is -1, so Yt through XYZUVW take 0 to 5, which NumModes counts.
 */
namespace Jalvador.PlugIns.OscilloscopeTool {

    public enum ViewMode {
        NumModes = 6,
        Settings= -1,
        Yt,
        XY,
        XY11,
        XYZ,
        XYZD,
        XYZUVW
    }
}
