namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// The names of a project check: what is to be done with an item found different between two
    /// places.
    /// </summary>
    public static class ProjectCheck
    {
        public enum Action
        {
            /// <summary>Nothing differs, or the difference is left as it is.</summary>
            Ignore,
            /// <summary>The item is missing on the checked side and is added there.</summary>
            Add,
            /// <summary>The item differs and is updated on the checked side.</summary>
            Update,
            /// <summary>The item exists only on the checked side and is given to the other.</summary>
            Export
        }
    }
}
