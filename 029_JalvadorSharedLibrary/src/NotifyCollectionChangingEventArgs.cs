using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Describes a change about to be announced: Count items from StartIndex.
    /// </summary>
    public class NotifyCollectionChangingEventArgs : EventArgs
    {
        public NotifyCollectionChangingEventArgs(NotifyCollectionChangingAction action, int startIndex, int count)
        {
            Action = action;
            StartIndex = startIndex;
            Count = count;
        }

        public NotifyCollectionChangingAction Action { get; private set; }
        public int StartIndex { get; private set; }
        public int Count { get; private set; }
    }
}
