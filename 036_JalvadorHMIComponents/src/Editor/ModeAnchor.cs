/*
 * Provides a transparent adorner over the whole editor canvas for editing modes to derive from,
 * plus static hit-testing helpers. The constructor requires an editor that has a canvas and a
 * selection, and it leaves the adorner collapsed and marked as ended. Start adds the adorner to
 * the canvas's adorner layer and shows it. Stop removes it, marks it ended and raises Ended with
 * the cancel flag. The transparent fill drawn in OnRender makes the adorner hit-testable over its
 * whole area. TraversePointHit and GetLandZoneID find the deepest visible host under a point and
 * the container that encloses it.
 */
namespace Jalvador.HMIComponents.Editor
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;

    using Drawing = System.Drawing;

    // From https://stackoverflow.com/questions/31643941/how-can-i-place-two-adorners-on-one-control
    // Our new way to use Adorners - ok, its extra laying, but at least we solve multiplicity problems with intuitive effort
    internal class ModeAnchor : Adorner, IMode, IDisposable
    {
        protected readonly HMIEditor _editor;
        protected readonly HMIEditorCanvas _canvas;
        protected readonly EditorSelection _selection;

        protected Brush _solidTransparentBrush;

        public HMIEditor Editor { get { return _editor; } }

        public ModeAnchor(HMIEditor editor)
            : base(editor.EditorCanvas)
        {
            if (editor == null) throw new ArgumentNullException("editor");
            this._editor = editor;

            _canvas = editor.EditorCanvas;
            
            if (_canvas == null)
                throw new ArgumentException("Editor has no canvas", "editor");

            _selection = editor.Selection;
            if (_selection == null)
                throw new ArgumentException("Editor has no selection", "editor");

            _solidTransparentBrush = new SolidColorBrush(Colors.Transparent);

            this.Visibility = Visibility.Collapsed;
            this.IsEnded = true;
        }

        ~ModeAnchor()
        {
            Dispose(false);
        }

        void IDisposable.Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool dispose)
        {
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            dc.DrawRectangle(_solidTransparentBrush, null, new Rect(0, 0, this.ActualWidth, this.ActualHeight));
        }

        public void Start(Func<ControlHost, bool> itemFilter)
        {
            // Only a hidden adorner is added to the layer, so repeated Start calls leave a single
            // instance in the layer.
            if (Visibility != Visibility.Visible)
            {
                AdornerLayer.GetAdornerLayer(_editor.EditorCanvas).Add(this);
                this.Visibility = Visibility.Visible;
                this.IsEnded = false;
            }
        }

        public static ControlHost TraversePointHit(ControlHost container, Drawing.Point pt, EditorSelection exclude, HMIEditor editor)
        {
            // A host matches only if it is not excluded, is visible through its whole tree and its
            // bounds contain the point. Children are tried before the host itself, so the deepest
            // match wins; among siblings, the first child that matches wins.
            if ((exclude == null || !exclude.Contains(container))
                && container.GetTreeVisibleInEditor()
                && editor.GetBounds(container).Contains(pt))
            {
                foreach (var ch in container.Children)
                {
                    ControlHost h = TraversePointHit(ch, pt, exclude, editor);
                    if (h != null) return h;
                }
                return container;
            }
            else
                return null;
        }

        public static int GetLandZoneID(Drawing.Point ptScreen, HMIEditor editor, EditorSelection exclude)
        {
            var host = TraversePointHit(editor.PageHost, ptScreen, exclude, editor);

            // Walks up from the hit host to the nearest container. A miss, or a hit with no
            // container below the page, gives 0, which then stands for the page itself.
            while (host != null && host != editor.PageHost)
            {
                if (host.IsContainer)
                    break;
                host = host.Parent;
            }

            return (host != null && host != editor.PageHost) ? host.GetHashCode() : 0;
        }

        // Operation should call this in case of a change caused not by the operator but by a script
        protected void UpdateView()
        {
            AdornerLayer.GetAdornerLayer(_canvas).Update();
        }


        #region IMode Members

        public virtual event ModeEnded Ended;
        public virtual bool IsEnded { get; protected set; }
        private bool _inStop;

        public virtual void Stop(bool cancel)
        {
            // _inStop blocks re-entry, for example when an Ended handler calls Stop again; the
            // finally block clears it even if the removal or a handler throws.
            if (_inStop) return;

            try
            {
                _inStop = true;

                if (!IsEnded)
                {
                    this.Visibility = Visibility.Collapsed;
                    AdornerLayer.GetAdornerLayer(_editor.EditorCanvas).Remove(this);
                    IsEnded = true;
                    if (Ended != null)
                        Ended(this, cancel);
                }
            }
            finally
            {
                _inStop = false;
            }
        }

        #endregion IMode Members
     }
}
