/*
 * Chooses between eight and four circles, stored as 0 and 1.
 */
namespace Jalvador.PlugIns.AgileDrive.Models.Functions.LoadInertia
{
    public enum CircleCount
    {
        Eight = 0,
        Four = 1,
    }
}
