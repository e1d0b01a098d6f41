/*
 * Declares a view mode that edits one kinematic group modifier and writes its changes back through
 * ApplyChanges.
 */
using Jalvador.Lib3D;
using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Render;
using Jalvador.MathLib;
using Jalvador.PlugIns.Visualization3D.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    interface IKinematiGroupEditMode : IViewMode
    {
        IKinematicGroupModifier Modifier { get; }
        void ApplyChanges();
    }
}
