namespace Jalvador.SharedLibrary
{
    /// <summary>Known variable modifiers for tokens.</summary>
    public class KnownTokenModifiers
    {
        /// <summary>
        /// Represents a global symbol which doesn't apply to any specific axis or other object.
        /// </summary>
        public const string Global = "";
        /// <summary>
        /// Represents a symbol that applies to any object.
        /// </summary>
        public const string Any = "Any";
        /// <summary> Represents a symbol that applies to all Axis objects. </summary>
        public const string Axis = "AXIS";
        /// <summary>Represents a symbol that applies to all Slot objects.</summary>
        public const string Slot = "SLOT";
        /// <summary> Represents a symbol that applies to all Process objects.</summary>
        public const string Process = "PROC";
        /// <summary> Represents a symbol that applies to all Communication Port objects.</summary>
        public const string Port = "PORT";
    }
}
