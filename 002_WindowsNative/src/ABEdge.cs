/*
 * Screen edges numbered 0 to 3, with -1 meaning no edge.
 */
namespace Windows.Native
{
    public enum ABEdge
    {
        ABE_UNDEFINED = -1,
        ABE_LEFT = 0,
        ABE_TOP = 1,
        ABE_RIGHT = 2,
        ABE_BOTTOM = 3
    }
}
