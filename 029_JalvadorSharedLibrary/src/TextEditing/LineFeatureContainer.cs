using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.AvalonEdit.Document;

namespace Jalvador.SharedLibrary.TextEditing
{
    /// <summary>
    /// The line decorations of a document (breakpoints, errors, modified lines ...), each with the
    /// owner that set it. Lines given to the methods are 0-based indexes; DecorationChanged tells
    /// the 0-based line to redraw. Features are listed in ascending line order.
    /// </summary>
    public class LineFeatureContainer : IDisposable
    {
        public delegate void DecorationChangedDelegate(object sender, int line);

        public event DecorationChangedDelegate DecorationChanged;

        private readonly List<LineFeature> _features = new List<LineFeature>();

        public LineFeatureContainer(TextDocument document)
        {
            Document = document;
        }

        public TextDocument Document { get; private set; }

        public bool HasFeatures
        {
            get { return _features.Count > 0; }
        }

        public IEnumerable<LineFeature> Features
        {
            get { return _features.OrderBy(f => f.Line).ToList(); }
        }

        /// <summary>
        /// Lines outside the document are ignored.
        /// </summary>
        public void SetDecoration(int line, LineDecorationIndex index, object owner, bool isStatic = false)
        {
            if (Document == null || line < 0 || line >= Document.LineCount)
                return;
            var feature = _features.FirstOrDefault(f => f.Line == line + 1);
            if (feature == null)
            {
                feature = new LineFeature(Document, line, isStatic);
                _features.Add(feature);
            }
            if (feature.Add(index, owner))
                OnDecorationChanged(line);
        }

        public void SetDecorations(int startLine, int count, LineDecorationIndex index, object owner, bool isStatic)
        {
            for (int line = startLine; line < startLine + count; line++)
                SetDecoration(line, index, owner, isStatic);
        }

        /// <summary>
        /// Without indexes every decoration goes.
        /// </summary>
        public void RemoveAllDecorations(params LineDecorationIndex[] indexes)
        {
            bool all = indexes == null || indexes.Length == 0 || indexes.Contains(LineDecorationIndex.All);
            foreach (var feature in _features.ToList())
            {
                bool changed = false;
                if (all)
                    changed = !feature.IsEmpty;
                else
                    foreach (var index in indexes)
                        changed |= feature.Remove(index);
                if (all || feature.IsEmpty)
                    _features.Remove(feature);
                if (changed)
                    OnDecorationChanged(feature.Line - 1);
            }
        }

        public void RemoveByOwner(object owner)
        {
            foreach (var feature in _features.ToList())
            {
                if (!feature.RemoveOwner(owner))
                    continue;
                if (feature.IsEmpty)
                    _features.Remove(feature);
                OnDecorationChanged(feature.Line - 1);
            }
        }

        /// <summary>
        /// After a deletion several features can have come to the same line: they become one.
        /// </summary>
        public void MergeSame(int line)
        {
            var same = _features.Where(f => f.Line == line + 1).ToList();
            for (int i = 1; i < same.Count; i++)
            {
                same[0].MergeFrom(same[i]);
                _features.Remove(same[i]);
            }
        }

        private void OnDecorationChanged(int line)
        {
            DecorationChanged?.Invoke(this, line);
        }

        public void Dispose()
        {
            _features.Clear();
            DecorationChanged = null;
        }
    }
}
