namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// A style defined in a design document, as the style lists show it: a named, enabled style is
    /// an item; a disabled one is a separator, or a cloaked item when it targets a control type;
    /// one without a name is the "no style" entry.
    /// </summary>
    public class StyleInfo : IStyleInfo
    {
        public StyleInfo(string name, string targetTypeName, bool isEnabled)
        {
            Name = name;
            TargetTypeName = targetTypeName;
            IsEnabled = isEnabled;
        }

        /// <summary>
        /// Gets the style's name; null for the "no style" entry.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the targeted control type name.
        /// </summary>
        public string TargetTypeName { get; }

        /// <summary>
        /// Gets whether the style can be chosen.
        /// </summary>
        public bool IsEnabled { get; }
    }
}
