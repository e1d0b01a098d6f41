// Stands in for AvalonDock's LayoutSerializationCallbackEventArgs (AvalonDock.Layout.Serialization): asks the
// application for the content of each tool window or document that a layout being read names.
using System.ComponentModel;

namespace AvalonDock.Layout.Serialization
{
    public class LayoutSerializationCallbackEventArgs : CancelEventArgs
    {
        public LayoutSerializationCallbackEventArgs(LayoutContent model, object previousContent)
        {
            Model = model;
            Content = previousContent;
        }

        public LayoutContent Model { get; private set; }

        public object Content { get; set; }
    }
}
