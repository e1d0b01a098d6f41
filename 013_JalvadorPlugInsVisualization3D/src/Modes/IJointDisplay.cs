/*
 * Declares a disposable joint display. It has on/off switches for hierarchy, labels and pointers,
 * activation and deactivation, syncing with a tree, pinning every label inside a given dock
 * rectangle, and clearing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Render;
using Jalvador.MathLib;
using Jalvador.PlugIns.Visualization3D.Themes;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    public interface IJointDisplay : IDisposable
    {
        bool DisplayHierarchy { get; set; }
        bool DisplayLabels { get; set; }
        bool DisplayPointers { get; set; }
        void SyncTree();
        void Activate();
        void Deactivate();
        void PinAllLabels(Rect dockArea);
        void Clear();
    }
}
