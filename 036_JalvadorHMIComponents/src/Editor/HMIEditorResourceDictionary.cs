namespace Jalvador.HMIComponents.Editor
{
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// The editor's cursors and gripper/anchor images. The cursors are the system ones of the same
    /// meaning; the images are blank placeholders of the gripper sizes (EditorSelection._gripSize,
    /// _gripMoveSize), as the original image files are absent.
    /// </summary>
    public static class HMIEditorResourceDictionary
    {
        public static Cursor Cursor_NorthSouth { get { return Cursors.SizeNS; } }

        public static Cursor Cursor_EastWest { get { return Cursors.SizeWE; } }

        public static Cursor Cursor_NorthWest { get { return Cursors.SizeNWSE; } }

        public static Cursor Cursor_NorthEast { get { return Cursors.SizeNESW; } }

        public static Cursor Cursor_DragMove { get { return Cursors.SizeAll; } }

        public static Cursor Cursor_CopyObject { get { return Cursors.Arrow; } }

        public static Cursor Cursor_Rope { get { return Cursors.Cross; } }

        public static Cursor Cursor_RopeAdd { get { return Cursors.Cross; } }

        public static Cursor Cursor_RopeRemove { get { return Cursors.Cross; } }

        public static BitmapSource GripperImage { get { return Blank(EditorSelection._gripSize); } }

        public static BitmapSource GripperMoveImage { get { return Blank(EditorSelection._gripMoveSize); } }

        public static BitmapSource AnchorImage { get { return Blank(EditorSelection._gripSize); } }

        private static BitmapSource Blank(int size)
        {
            var bmp = BitmapSource.Create(size, size, 96, 96, PixelFormats.Bgra32, null, new byte[size * size * 4], size * 4);
            bmp.Freeze();
            return bmp;
        }
    }
}
