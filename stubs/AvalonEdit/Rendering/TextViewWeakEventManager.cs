// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Rendering): weak event managers for the TextView's events.
using ICSharpCode.AvalonEdit.Utils;

namespace ICSharpCode.AvalonEdit.Rendering
{
    public static class TextViewWeakEventManager
    {
        public sealed class VisualLinesChanged : WeakEventManagerBase<VisualLinesChanged, TextView>
        {
            protected override void StartListening(TextView source) { source.VisualLinesChanged += DeliverEvent; }
            protected override void StopListening(TextView source) { source.VisualLinesChanged -= DeliverEvent; }
        }

        public sealed class ScrollOffsetChanged : WeakEventManagerBase<ScrollOffsetChanged, TextView>
        {
            protected override void StartListening(TextView source) { source.ScrollOffsetChanged += DeliverEvent; }
            protected override void StopListening(TextView source) { source.ScrollOffsetChanged -= DeliverEvent; }
        }
    }
}
