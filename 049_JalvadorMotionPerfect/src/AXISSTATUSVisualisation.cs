/*
 * Declares three enum values: legacy, bitset and combined.
 */
namespace Jalvador.MotionPerfect
{
	public enum AXISSTATUSVisualisation
	{
		legacy, bitset, combined
	}
}
