namespace Jalvador.PlugIns.HMIDesigner
{
    using Jalvador.BaseLib;

    /// <summary>
    /// An editor interface to defined styles in a design document.
    /// </summary>
    public interface IStyleInfo : INamed
    {
        /// <summary>
        /// Gets the targeted control type name.
        /// </summary>
        /// <value>The target type.</value>
        string TargetTypeName { get; }
    }
}
