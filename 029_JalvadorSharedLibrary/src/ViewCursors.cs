/*
 * Supplies four shared cursors for pan, zoom, zoom rectangle and rotate. Each is loaded from an
 * IconSet resource through CursorLoader on first access and kept in a static field for later
 * calls.
 */
using System.Windows.Input;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.SharedLibrary
{
    public static class ViewCursors
    {
        /// <summary>
        /// These fields stay null until the matching property is first read.
        /// </summary>
        private static Cursor _pan;
        private static Cursor _zoom;
        private static Cursor _zoomRect;
        private static Cursor _rotate;

        public static Cursor Pan
        {
            get
            {
                // A load happens only while the field is null, so a non-null result is reused, and
                // a null result leads to another load on the next access.
                if (_pan == null)
                    _pan = CursorLoader.LoadCursorFromResource(IconSet.Cursor_Pan);

                return _pan;
            }
        }

        public static Cursor Zoom
        {
            get
            {
                if (_zoom == null)
                    _zoom = CursorLoader.LoadCursorFromResource(IconSet.Cursor_Zoom);

                return _zoom;
            }
        }

        public static Cursor ZoomRect
        {
            get
            {
                if (_zoomRect == null)
                    _zoomRect = CursorLoader.LoadCursorFromResource(IconSet.Cursor_ZoomRect);

                return _zoomRect;
            }
        }

        public static Cursor Rotate
        {
            get
            {
                if (_rotate == null)
                    _rotate = CursorLoader.LoadCursorFromResource(IconSet.Cursor_Rotate);

                return _rotate;
            }
        }
    }
}
