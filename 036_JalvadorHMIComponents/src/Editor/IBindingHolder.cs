namespace Jalvador.HMIComponents.Editor
{
    using Jalvador.BaseLib;

    /// <summary>
    /// Base interface for members that cen hold a binding to a PLC
    /// tag.
    /// </summary>
    public interface IBindingHolder : INamed
    {
        /// <summary>
        /// Binding to UIC tag (ocurrence data).
        /// </summary>
        PropertyDataBinding Binding { get; set; }

        /// <summary>
        /// True if the object has binding.
        /// </summary>
        bool IsBound { get; }

        /// <summary>
        /// True if the member can have bindings.
        /// </summary>
        bool IsBindable { get; }

        /// <summary>
        /// Returns a copy of the occurrence, maybe null.
        /// </summary>
        /// <returns>Copy or null.</returns>
        PropertyDataBinding GetBindingCopy();
    }
}
