/*
 * Event arguments that carry one ControlHost; the constructor rejects null, so handlers can read
 * ControlHost without a null check.
 */
using System;
using System.ComponentModel;
using Jalvador.TGDLib;
using System.ComponentModel.Design;


namespace Jalvador.HMIComponents.Editor
{
    public class ControlHostEventArgs : System.EventArgs
    {
        public ControlHost ControlHost { get; }
        public ControlHostEventArgs(ControlHost controlHost)
        {
            this.ControlHost = controlHost ?? throw new ArgumentNullException("controlHost");
        }
    }
}
