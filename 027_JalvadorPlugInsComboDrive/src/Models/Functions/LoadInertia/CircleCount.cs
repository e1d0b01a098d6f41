namespace Jalvador.PlugIns.ComboDrive.Models.Functions.LoadInertia
{
    /// <summary>
    /// The size of the inertia detection movement
    /// </summary>
    public enum CircleCount
    {
        /// <summary>
        /// Eight is 0 and Four is 1. The values may be stored, so their order should not change.
        /// </summary>
        Eight = 0, Four
    }
}
