namespace Jalvador.ProfilesLib.Models
{
    /// <summary>
    /// The default point type is Point, which maps to a plot symbol. Other types
    /// are used for extended properties of capping points, which specify a line
    /// to be plotted connecting the start point to the end point.
    /// </summary>
    public enum ProfilePointType
    {
        Point,
        /// <summary>
        /// LineStart and LineEnd are meant to be used as a pair, marking the two ends of a plotted
        /// line.
        /// </summary>
        LineStart,
        LineEnd
    }
}
