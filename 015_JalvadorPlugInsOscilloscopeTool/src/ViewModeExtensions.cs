/*
 * Extension methods on ViewMode that give the number of traces in a display group and step
 * cyclically through the modes.
 */
using System;


namespace Jalvador.PlugIns.OscilloscopeTool {
    public static class ViewModeExtensions {

        private static readonly int NumModes = 6;

        /// <summary>
        /// Settings uses six traces like XYZUVW, and any unlisted value throws ArgumentException.
        /// </summary>
        public static int NumTracesPerGroup(this ViewMode mode) {
            switch (mode) {
                case ViewMode.Yt: return 1;
                case ViewMode.XY:
                case ViewMode.XY11: return 2;
                case ViewMode.XYZ: return 3;
                case ViewMode.XYZD: return 4;
                case ViewMode.XYZUVW: return 6;
                case ViewMode.Settings: return 6;
                default:
                    throw new System.ArgumentException();
            }
        }

        /// <summary>
        /// Wraps modulo NumModes: integer 5 goes to 0, and PrevMode takes 0 to 5.
        /// </summary>
        public static ViewMode NextMode(this ViewMode mode) {
            return (ViewMode)(((int)mode + 1) % NumModes);
        }
        public static ViewMode PrevMode(this ViewMode mode) {
            return (ViewMode)(((int)mode + NumModes - 1) % NumModes);
        }

        public static bool Is3DMode(this ViewMode mode) {
            return mode == ViewMode.XYZ || mode == ViewMode.XYZD || mode == ViewMode.XYZUVW;
        }
    }
}
