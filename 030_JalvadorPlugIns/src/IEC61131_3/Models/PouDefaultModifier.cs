namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// What a new program unit of a language gets by default: nothing special, or no breakpoints
    /// and no watches (the structured text units).
    /// </summary>
    public enum PouDefaultModifier
    {
        Normal,
        NoBpOrWa
    }
}
