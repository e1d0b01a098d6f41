/*
 * Lists the viewer's interaction modes. Pan has the value zero, so it is the enum's default value.
 */
namespace Jalvador.ProfilesLib.Rendering {
    public enum ViewerModes {
        Unknown = -1,
        Pan = 0,
        Zoom,
        ZoomRect,
        MovePoint,
        InsertPoint,
        InsertLine
    }
}
