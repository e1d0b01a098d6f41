using System;
using System.Windows;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// The menu entry and tool bar button of the external devices tree (RemoteDeviceTreeControl).
    /// </summary>
    public partial class RemoteDeviceTreeControlDictionary : ResourceDictionary
    {
        /// <summary>
        /// One instance per thread, created on first use, since WPF resources belong to the thread
        /// that made them.
        /// </summary>
        [ThreadStatic]
        private static RemoteDeviceTreeControlDictionary _instance;

        public RemoteDeviceTreeControlDictionary()
        {
            InitializeComponent();
        }

        public static RemoteDeviceTreeControlDictionary Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new RemoteDeviceTreeControlDictionary();
                return _instance;
            }
        }
    }
}
