/*
 * Carries one mouse-over result: an over-trace flag, its text, the original X/Y position and a WPF
 * trace colour.
 */
using System.Windows.Media;

namespace Jalvador.PlugIns.OscilloscopeTool {
    public struct MouseOverInfo {
        public bool IsOverTrace;
        public string TextInfo;
        public double OriginalPositionX;
        public double OriginalPositionY;
        public Color TraceColor;

    }
}
