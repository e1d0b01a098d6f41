using System;
using System.Collections;
using System.Collections.Generic;
using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Walks the find and replace targets of a page depth first - the page's properties, events,
    /// variables, styles, then each control with its own - one target at a time, so the page
    /// editor's quick find moves from one match to the next and wraps around by Reset.
    /// </summary>
    public class FindReplaceIterator : IEnumerator<FindReplaceTarget>
    {
        private readonly Stack<IEnumerator<FindReplaceTarget>> _stack = new Stack<IEnumerator<FindReplaceTarget>>();
        private FindReplaceTarget _current;

        public FindReplaceIterator(SearchPath rootPath, IFindReplace root)
        {
            RootPath = rootPath;
            Root = root;
            Reset();
        }

        /// <summary>
        /// The page the walk starts at.
        /// </summary>
        public IFindReplace Root { get; private set; }

        public SearchPath RootPath { get; private set; }

        public FindReplaceTarget Current => _current;

        object IEnumerator.Current => _current;

        /// <summary>
        /// Goes to the next target; false past the last one.
        /// </summary>
        public bool MoveNext()
        {
            // a target holding targets of its own is visited before them
            if (_current?.Target != null)
                Push(_current.Target, _current.Path);
            while (_stack.Count > 0)
            {
                var top = _stack.Peek();
                if (top.MoveNext())
                {
                    _current = top.Current;
                    return true;
                }
                _stack.Pop();
            }
            _current = null;
            return false;
        }

        /// <summary>
        /// Starts again at the page.
        /// </summary>
        public void Reset()
        {
            _stack.Clear();
            _current = null;
            if (Root != null)
                Push(Root, RootPath);
        }

        private void Push(IFindReplace node, SearchPath path)
        {
            var targets = node.EnumFindReplaceTargets(path);
            if (targets != null)
                _stack.Push(targets.GetEnumerator());
        }

        public void Dispose()
        {
            _stack.Clear();
            _current = null;
        }
    }
}
