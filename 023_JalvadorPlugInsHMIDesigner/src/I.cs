namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Names the designer's resources are kept under.
    /// </summary>
    public static class I
    {
        /// <summary>
        /// Keys of the property editors' templates (HMIResourceDictionary).
        /// </summary>
        public static class CC
        {
            public const string DT_PROPERTY_DISPLAY_NAME = "dtPropertyDisplayName";
        }
    }
}
