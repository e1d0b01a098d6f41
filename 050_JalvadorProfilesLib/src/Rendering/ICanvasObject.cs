using System;
using System.Collections.Generic;
using System.Drawing;

namespace Jalvador.ProfilesLib.Rendering
{
    public interface ICanvasObject : IDisposable
    {
        #region [methods]

        /// <summary>
        /// Hittest object's renderer.
        /// </summary>
        /// <param name="localToScreenTransform">
        /// translates input coordinate system (mouse position coordinates)
        /// to coordinate system of this object's renderer.
        /// </param>
        ICanvasObject HitTest(ICoordTransform localToScreenTransform,
            double screenX, double screenY, out double hitX, out double hitY);

        /// <summary>
        /// Apply this renderer's color scheme to graphics color fields.
        /// </summary>
        void ApplyColorScheme();

        #endregion

        #region [properties]

        /// <summary>
        /// Identifies this object among the canvas objects.
        /// </summary>
        uint ID { get; }

        bool IsVisible{ get; set; }

        bool IsSelected { get; set; }

        bool IsHighlighted { get; set; }

        /// <summary>
        /// When false, HitTest is expected to skip this object.
        /// </summary>
        bool IsHitTestVisible { get; set; }

        Color ForegroundColor { get; set; }

        Color BackgroundColor { get; set; }

        Color SelectedColor { get; set; }

        IEnumerable<ICanvasObject> Children { get; }

        ICoordTransform Transform { get; }

        ICanvasObjectRenderer Renderer { get; }

        #endregion
    }
}
