namespace Jalvador.ProfilesLib.Views
{
    /// <summary>
    /// Modes available for navigating and editing a 2d profile preview.
    /// </summary>
    public enum ViewerModes
    {
        /// <summary>
        /// Unknown is -1 so it stays apart from the real modes, which are numbered from zero.
        /// </summary>
        Unknown = -1,
        Pan = 0,
        Zoom = 1,
        ZoomRect = 2,
        MovePoint = 3,
        InsertPoint = 4,
        InsertLine = 5,
        /// <summary>
        /// Moving a cursor of the curves (the drive scope's first cursor); this build's own value.
        /// </summary>
        Cursor1 = 6
    }
}
