namespace Jalvador.ProfilesLib.Models
{
    /// <summary>
    /// Struct that contains the relevant data for loading a point from a profile file.
    /// Passed as a model reference to the points to the profile model, which builds a
    /// set of Curve objects from the specified profile information.
    /// </summary>
    public struct ImportPoint
    {
        /// <summary>
        /// X is the horizontal coordinate; the four values below are read at that X.
        /// </summary>
        public double X;
        public double Position;
        public double Speed;
        public double Acceleration;
        public double Jerk;
        /// <summary>
        /// Defaults to Point, because that is the first enum member and a struct starts zeroed.
        /// </summary>
        public ProfilePointType Type;
        /// <summary>
        /// Null after default construction, since string is a reference type.
        /// </summary>
        public string DisplayName;
        public bool ShowNameInGraph;
    }
}
