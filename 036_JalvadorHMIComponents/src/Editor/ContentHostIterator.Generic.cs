/*
 * Walks every content host in the editor depth-first, in pre-order: the page host first, then each
 * page child together with its whole subtree, then each popup host with its subtree. The stack
 * holds copies of sibling lists that are still pending. Each MoveNext takes the first host off the
 * top list, then pushes that host's children, so a subtree is finished before its next sibling.
 * Reset clears all state, and the next MoveNext restarts from the page host.
 */
using System.Collections.Generic;
using System.Linq;
using Jalvador.TGDLib;

namespace Jalvador.HMIComponents.Editor
{
    public class ContentHostIterator : IEnumerator<ContentHost>
    {
        private HMIEditorControl _editor;
        private ContentHost _current;
        /// <summary>
        /// The top list holds the siblings still pending at the deepest open level. Each list is a
        /// copy, so removing visited items leaves the hosts' own Children collections untouched.
        /// </summary>
        private Stack<List<ContentHost>> _tree =
            new Stack<List<ContentHost>>();

        public ContentHostIterator(HMIEditorControl editor)
        {
            this._editor = editor;
            this._current = null;
        }

        public ContentHost Current
        {
            get
            {
                return _current;
            }
        }

        public void Dispose()
        {
            _editor = null;
            _current = null;
            _tree.Clear();
            _tree = null;
        }

        object System.Collections.IEnumerator.Current
        {
            get
            {
                return _current;
            }
        }

        /// <summary>
        /// A children collection is skipped when it has no items or when its first item is null, so
        /// no list is pushed for it.
        /// </summary>
        private void PushCurrentChildren()
        {
            if (_current != null && _current.Children != null && _current.Children.FirstOrDefault() != null)
            {
                _tree.Push(new List<ContentHost>(_current.Children));
            }
        }

        public bool MoveNext()
        {
            // First time through?
            if (_current == null)
            {
                PageHost pageHost;

                // A null current marks the first call. If PageHost is not a PageHost, it is still
                // yielded, but its children are never pushed.
                pageHost = (_current = _editor.PageHost) as PageHost;

                // Push the page children
                if (_editor.GetPopupHosts.FirstOrDefault() != null)
                {
                    // Popups are pushed before the page children, so they sit lower in the stack
                    // and come out only after the whole page tree.
                    _tree.Push(new List<ContentHost>(_editor.GetPopupHosts));
                }

                if (pageHost != null && pageHost.Children.FirstOrDefault() != null)
                {
                    _tree.Push(new List<ContentHost>(pageHost.Children));
                }
                return true;
            }

            // End of iteration?
            if (_tree.Count == 0)
            {
                return false;
            }

            // Not the first time through, and there is a stack to pop
            List<ContentHost> list = _tree.Peek();

            // Remove empty lists
            while (list != null && (list.Count == 0 && _tree.Count > 0))
            {
                // Popping an exhausted list climbs back to the parent level's remaining siblings.
                // The loop stops at the first non-empty list or when the stack runs out.
                _tree.Pop();
                if (_tree.Count > 0)
                {
                    list = _tree.Peek();
                }
                else
                {
                    list = null;
                }
            }

            // Finally check for another element
            if (list != null && list.Count != 0)
            {
                // Get the first child of the list on top of the stack
                _current = list.First<ContentHost>();
                // Remove it from the list
                list.Remove(_current);
                // Push its children onto the stack
                this.PushCurrentChildren();
                return true;
            }
            else
            {
                // Ran out of elements
                return false;
            }
        }


        
        /// <summary>
        /// Clearing current makes the next MoveNext take the first-call branch again, so iteration
        /// starts over from the page host.
        /// </summary>
        public void Reset()
        {
            _current = null;
            _tree.Clear();
        }
    }
}
