namespace Jalvador.MotionPerfect.Tools.GlobalData
{
    /// <summary>
    /// The mode of global data types shown in the editor.
    /// </summary>
    /// <remarks>
    /// Used directly for menu management, so any changes
    /// to this <see cref="enum"/> must also be followed
    /// through in SharedMenu.xaml.
    /// </remarks>
    public enum EditorMode
    {
        /// <summary>
        /// Order must match the menu items in SharedMenu.xaml.
        /// </summary>
        DataTypes,
        Variables,
        Tags
    }
}
