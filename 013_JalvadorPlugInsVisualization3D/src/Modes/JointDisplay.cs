/*
 * Declares an abstract joint display for subclasses to implement: it is activated and deactivated,
 * synced, cleared and disposed, and three flags set what it displays.
 */
using System.Windows;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    public abstract class JointDisplay : System.IDisposable
    {
        public abstract void Dispose();
        public abstract void SyncTree();
        public abstract void Activate();
        public abstract void Deactivate();
        /// <summary>
        /// How labels are placed within dockArea is left to each subclass.
        /// </summary>
        public abstract void PinAllLabels(Rect dockArea);
        public abstract void Clear();
        public abstract bool DisplayHierarchy { get; set; }
        public abstract bool DisplayLabels { get; set; }
        public abstract bool DisplayPointers { get; set; }

        protected JointDisplay()
        {

        }
    }
}
