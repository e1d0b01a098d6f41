namespace Jalvador.HMIComponents.Editor
{
    using System.Drawing;
    using System;

    /// <summary>
    /// An interface that the Editor class uses to position objects.
    /// These values are the bounds of the <see cref="ContentHost.Content"/>
    /// of a <see cref="ControlHost"/>, hence the IComponentView.
    /// </summary>
    internal interface ISpatialObject
    {
        /// <summary>
        /// The location of the <c>Content</c>.
        /// </summary>
        Point ContentLocation { get; set; }

        /// <summary>
        /// The size and location of the <c>Content</c>.
        /// </summary>
        Rectangle ContentBounds { get; set; }

        /// <summary>
        /// <c>Content</c> X-coordinate.
        /// </summary>
        double Left { get; }

        /// <summary>
        /// <c>Content</c> Y-coordinate.
        /// </summary>
        double Top { get; }

        /// <summary>
        /// Move the <c>Content</c>.
        /// </summary>
        /// <param name="x">X.</param>
        /// <param name="y">Y.</param>
        void MoveTo1(int x, int y);

        /// <summary>
        /// The global location of the <c>Content</c> itself including additional content
        /// such as captions.
        /// </summary>
        Point ContentGlobalLocation { get; set; }

        /// <summary>
        /// Move the control or <c>Content</c> by specifying the new control location.
        /// </summary>
        /// <param name="x">X.</param>
        /// <param name="y">Y.</param>
        void MoveToGlobal(int x, int y);

        /// <summary>
        /// An event raised when the bounds or location of the object changed.
        /// </summary>
        event EventHandler ContentBoundsChanged;

        /// <summary>
        /// <c>Content</c> width.
        /// </summary>
        double Width { get; }

        /// <summary>
        /// <c>Content</c> height.
        /// </summary>
        double Height { get; }
    }
}
