/*
 * Holds one shared BitmapSurfaceProvider, created on first use, and exposes its get, return and
 * clear operations as static calls.
 */
namespace Jalvador.HMI.Support {
    public static class CanvasCache {
        private static BitmapSurfaceProvider s_Instance = null;

        public static BitmapSurfaceProvider Instance {
            get {
                if (s_Instance == null) { s_Instance = new BitmapSurfaceProvider(); }
                return s_Instance;
            }
        }

        internal static void ClearCache() {
            // Does not create the provider just to clear it. Clear disposes the cached bitmaps but
            // leaves the provider usable.
            if (s_Instance != null) {
                s_Instance.Clear();
            }
        }

        internal static CanvasBitmap GetCanvas(int w, int h) {
            return CanvasCache.Instance.GetBitmap(w, h);
        }

        internal static void ReturnCanvas(CanvasBitmap canvas) {
            CanvasCache.Instance.ReturnBitmap(canvas);
        }
        
    }

}
