/*
 * Carries the previous and new parent of a spatial object to event handlers. Both values are fixed
 * at construction.
 */
using System;
using Jalvador.SharedLibrary;

namespace Jalvador.Lib3D
{
    public class ParentChangedEventArgs : EventArgs
    {
        public readonly ISpatialObject OldParent;
        public readonly ISpatialObject NewParent;

        public ParentChangedEventArgs(ISpatialObject oldParent, ISpatialObject newParent)
        {
            OldParent = oldParent;
            NewParent = newParent;
        }
    }
}
