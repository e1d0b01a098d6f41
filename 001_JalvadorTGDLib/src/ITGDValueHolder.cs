using System;

namespace Jalvador.TGDLib
{
    using Jalvador.BaseLib;
    /// <summary>
    /// Represents certain behaviour for persistence classes representing data items
    /// that are relevant within the context of a jalvador GUI.
    /// </summary>
    public interface ITGDValueHolder : IFindReplace, IPathNode, IValidatable
    {
        /// <summary>
        /// Name used to identify the value's type when it is written out and read back.
        /// </summary>
        string TypeName { get; }
        /// <summary>
        /// Builds the runtime object for a control, using the context to resolve images, fonts and
        /// sibling controls.
        /// </summary>
        object ConstructValue(IControlContext context);
        void WriteToXML(IXmlWriter writer);

        /// <summary>
        /// Runs the action on this holder and on nested holders.
        /// </summary>
        void ExecuteActionRecursive(System.Action<ITGDValueHolder> action);

        /// <summary>
        /// Apply a resizing transformation to the parts of the control value that relate to relative screen positioning.
        /// </summary>
        /// <param name="scaleX">Scales the X screen position.</param>
        /// <param name="translateX">Translates the X screen position.</param>
        /// <param name="scaleY">Scales the Y screen position.</param>
        /// <param name="translateY">Translates the Y screen position.</param>
        bool TransformValue(float scaleX, float translateX, float scaleY, float translateY, HMIValueScaing mode);

        /// <summary>
        /// Returns a new instance of the object, worth applying to HMI component properties etc.
        /// </summary>
        ITGDValueHolder Clone();
    }

}
