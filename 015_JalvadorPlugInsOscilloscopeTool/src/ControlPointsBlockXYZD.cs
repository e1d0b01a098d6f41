/*
 * Carries one block of XYZD control points. The timestamp, write count, point array and extents it
 * shares with other blocks come from ControlPointsBlockBase, and four public CycleBuffer fields
 * reference the X, Y, Z and D source buffers.
 */
namespace Jalvador.PlugIns.OscilloscopeTool
{
    internal class ControlPointsBlockXYZD : ControlPointsBlockBase<PointXYZD>
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public ScopeDataSet.CycleBuffer SourceX;
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public ScopeDataSet.CycleBuffer SourceY;
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public ScopeDataSet.CycleBuffer SourceZ;
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public ScopeDataSet.CycleBuffer SourceD;
    }
}
