namespace Jalvador.HMIComponents.Editor
{
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using Jalvador.TGDLib;

    /// <summary>
    /// Manages the value of a property in the editor.
    /// </summary>
    [SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SP2002:InterfaceMembersShouldBeCorrectlyDocumented", Justification = "Reviewed.")]
    public interface IValueHost : IPathNode, IValidatable
    {
        /// <summary>
        /// Returns a clone of this object.
        /// </summary>
        /// <param name="editor">Editor.</param>
        /// <returns>Clone.</returns>
        IValueHost Clone(HMIEditor editor);

        /// <summary>
        /// Constructs a value from its members, which can in turn be IValueHost.
        /// Hence this method is called recursively in such a case. The method
        /// returns null if the value's type is not constructable. Before calling
        /// this method, the actual type of the value and the run-type should be
        /// checked to see if a value can be constructed. If not, a value holder
        /// should be created, see the method
        /// <see cref="ContentHost.PropertyHost.CreateValueHolder()"/>
        /// which should be identical in terms of whether or not it requires a
        /// pupa value instead.
        /// </summary>
        /// <param name="context">Perspective.</param>
        /// <returns>Value, or null if failed.</returns>
        object ConstructValue(IControlContext context);

        /// <summary>
        /// Takes a <c>ITGDValueHolder</c> and sets its internals. The method
        /// is called recursively if the Value in question is complex.
        /// </summary>
        /// <param name="tgdValue">TGD value.</param>
        /// <param name="editor">Editor.</param>
        void FromTGDValue(ITGDValueHolder tgdValue, HMIEditor editor);

        /// <summary>
        /// Converts this editor value to a TGD value holder.
        /// </summary>
        /// <returns>TGD valuye holder.</returns>
        ITGDValueHolder ToTGDValue();

        /// <summary>
        /// Called when an external image has been updated.
        /// </summary>
        /// <param name="oldImage">Old image.</param>
        /// <param name="newImage">New image.</param>
        /// <returns>Result of the update.</returns>
        bool OnExternalImageUpdated(Image oldImage, Image newImage);
    }
}
