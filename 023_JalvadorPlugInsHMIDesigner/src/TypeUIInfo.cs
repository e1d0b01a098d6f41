using System;
using System.Windows;
using System.Windows.Input;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Information of the given type for the Toolbox View, and the Add Screen Element commands.
    /// </summary>
    public class TypeUIInfo
    {
        /// <summary>
        /// The type
        /// </summary>
        public Type Type { get; set; }
        /// <summary>
        /// The type's display name
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// The key into the ResourceDictionary for the image to use
        /// </summary>
        public ResourceKey ImageKey { get; set; }
        /// <summary>
        /// A KeyBinding for an Add Screen Element command - can be null, if not in use
        /// </summary>
        public KeyBinding KeyBinding { get; set; }

        /// <summary>
        /// key may be null when the type has no Add Screen Element shortcut.
        /// </summary>
        public TypeUIInfo(string text, ResourceKey imageKey, Type type, KeyBinding key)
        {
            this.Text = text;
            this.ImageKey = imageKey;
            this.Type = type;
            this.KeyBinding = key;
        }

        /// <summary>
        /// Lets instances be built through property setters, for example in XAML or object
        /// initializers.
        /// </summary>
        public TypeUIInfo() { }
    }
}
