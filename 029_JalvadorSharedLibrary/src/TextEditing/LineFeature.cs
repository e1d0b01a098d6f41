using System.Collections.Generic;
using System.Linq;
using ICSharpCode.AvalonEdit.Document;

namespace Jalvador.SharedLibrary.TextEditing
{
    /// <summary>
    /// The decorations of one document line. A feature follows its line through edits through an
    /// anchor at the line start, unless it was created static, in which case it stays on its line
    /// number. Line is 1-based, like AvalonEdit's line numbers.
    /// </summary>
    public class LineFeature
    {
        private readonly TextAnchor _anchor;
        private readonly int _staticLine;
        private readonly Dictionary<LineDecorationIndex, List<object>> _decorations = new Dictionary<LineDecorationIndex, List<object>>();

        internal LineFeature(TextDocument document, int lineIndex, bool isStatic)
        {
            _staticLine = lineIndex + 1;
            if (!isStatic)
            {
                _anchor = document.CreateAnchor(document.GetLineByNumber(lineIndex + 1).Offset);
                _anchor.MovementType = AnchorMovementType.BeforeInsertion;
                _anchor.SurviveDeletion = true;
            }
        }

        public int Line
        {
            get { return _anchor != null ? _anchor.Line : _staticLine; }
        }

        /// <summary>
        /// The anchor that keeps the feature on its line; null for a static feature.
        /// </summary>
        public TextAnchor Anchor
        {
            get { return _anchor; }
        }

        /// <summary>
        /// The first owner of the decoration on this line, or null.
        /// </summary>
        public object GetOwner(LineDecorationIndex index)
        {
            List<object> owners;
            return _decorations.TryGetValue(index, out owners) ? owners.FirstOrDefault() : null;
        }

        public bool HasDecorator(LineDecorationIndex index)
        {
            if (index == LineDecorationIndex.All)
                return _decorations.Count > 0;
            return _decorations.ContainsKey(index);
        }

        internal bool IsEmpty
        {
            get { return _decorations.Count == 0; }
        }

        /// <summary>
        /// Returns false when the owner already had that decoration here.
        /// </summary>
        internal bool Add(LineDecorationIndex index, object owner)
        {
            List<object> owners;
            if (!_decorations.TryGetValue(index, out owners))
                _decorations[index] = owners = new List<object>();
            if (owners.Contains(owner))
                return false;
            owners.Add(owner);
            return true;
        }

        internal bool Remove(LineDecorationIndex index)
        {
            return _decorations.Remove(index);
        }

        internal bool RemoveOwner(object owner)
        {
            bool removed = false;
            foreach (var index in _decorations.Keys.ToList())
            {
                var owners = _decorations[index];
                if (owners.Remove(owner))
                {
                    removed = true;
                    if (owners.Count == 0)
                        _decorations.Remove(index);
                }
            }
            return removed;
        }

        internal void MergeFrom(LineFeature other)
        {
            foreach (var pair in other._decorations)
            {
                foreach (var owner in pair.Value)
                    Add(pair.Key, owner);
            }
        }
    }
}
