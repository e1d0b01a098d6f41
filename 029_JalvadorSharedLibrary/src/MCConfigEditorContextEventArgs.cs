/*
 * Event data carrying the configuration parameter an editor event refers to; it is fixed at
 * construction.
 */
using System;

namespace Jalvador.SharedLibrary
{
    public class MCConfigEditorContextEventArgs : EventArgs
    {
        public IMCConfigParameter Parameter { get; private set; }

        public MCConfigEditorContextEventArgs(IMCConfigParameter parameter)
        {
            Parameter = parameter;
        }
    }
}
