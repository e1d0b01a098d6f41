/*
 * Describes a disposable node of a canvas tree. Each node has an ID, visibility, selection and
 * highlight state, three colors, a model object, child nodes, its own transform and a renderer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Views
{
    public interface ICanvasObject : IDisposable
    {
        uint ID { get; }

        bool IsVisible { get; set; }
        bool IsSelected { get; set; }
        bool IsHighlighted { get; set; }
        bool IsHitTestVisible { get; set; }
        Color ForegroundColor { get; set; }
        Color BackgroundColor { get; set; }
        Color SelectedColor { get; set; }

        object Model { get; }
        IEnumerable<ICanvasObject> Children { get; }
        ICoordTransform Transform { get; }

        /// <summary>
        /// Takes screen coordinates and the local-to-screen transform, and returns an object along
        /// with the hit coordinates through the out parameters.
        /// </summary>
        ICanvasObject HitTest(ICoordTransform localToScreenTransform, double screenX, double screenY,
            out double hitX, out double hitY);
        ICanvasObjectRenderer Renderer { get; }
        void ApplyColorScheme();
    }

}
