/*
 * Walks all content hosts of a page editor depth first, using a stack of sibling lists still to
 * visit. The first MoveNext yields the page host and pushes the popup hosts and then the page's
 * children, so the page's tree is visited before the popups. Every list is a copy, so the walk
 * removes entries without touching the editor's own collections. Reset clears the stack so the
 * next MoveNext starts from the page again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Jalvador.HMI.Controls;

namespace Jalvador.HMIComponents.Editor
{
    // Iterates over every content host on the HMIEditorControl, including component composites.
    public partial class ContentHostIterator : IDisposable, IEnumerator
    {
        public ContentHostIterator(HMIEditorControl editor)
        {
            _tree = new Stack<List<ContentHost>>();
            _editor = editor;
            _current = null;
        }

        public ContentHost Current { get { return _current; } }

        public void Dispose()
        {
            _editor = null;
            _current = null;
            _tree.Clear();
            _tree = null;
        }

        object IEnumerator.Current { get { return _current; } }

        private void PushCurrentChildren()
        {
            if (_current != null &&
                _current.Children != null &&
                _current.Children.FirstOrDefault() != null)
            {
                _tree.Push(new List<ContentHost>(_current.Children));
            }
        }

        public bool MoveNext()
        {
            if (_current == null)
            {
                _current = _editor.PageHost;
                var popups = _editor.GetPopupHosts;
                if (popups.FirstOrDefault() != null)
                {
                    _tree.Push(new List<ContentHost>(popups));
                }
                var page = _current as PageHost;
                if (page != null && page.Children.FirstOrDefault() != null)
                {
                    _tree.Push(new List<ContentHost>(page.Children));
                }
                return true; // always non-null since this is a page editor
            }

            if (_tree.Count == 0)
            {
                return false;
            }

            var next = _tree.Peek();

            // Bubble up to a containing list that isn't empty
            while (next != null && next.Count == 0 && _tree.Count > 0)
            {
                // Exhausted lists are popped until a non-empty one is on top; once the stack runs
                // empty, the walk ends.
                _tree.Pop();
                if (_tree.Count > 0) next = _tree.Peek();
                else next = null;
            }

            // If next is not null at this point, it should contain something
            if (next != null && next.Count > 0)
            {
                // The first remaining entry of the top list is taken and removed, and its children
                // are pushed above, so a host's descendants come before its later siblings.
                _current = next.First();
                next.Remove(_current);
                PushCurrentChildren();
                return true;
            }

            return false;
        }

        public void Reset()
        {
            _current = null;
            _tree.Clear();
        }
    }
}
