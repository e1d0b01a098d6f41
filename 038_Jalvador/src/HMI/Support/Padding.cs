using System;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// Inner spacing of a content area: left, top, right and bottom, in pixels. Stands where the
    /// desktop framework has System.Windows.Forms.Padding, which the compact framework lacks.
    /// </summary>
    [Serializable]
    public struct Padding
    {
        public static readonly Padding Empty = new Padding(0);

        private int _left;
        private int _top;
        private int _right;
        private int _bottom;

        public Padding(int all)
            : this(all, all, all, all)
        {
        }

        public Padding(int left, int top, int right, int bottom)
        {
            _left = left;
            _top = top;
            _right = right;
            _bottom = bottom;
        }

        public int Left { get { return _left; } set { _left = value; } }
        public int Top { get { return _top; } set { _top = value; } }
        public int Right { get { return _right; } set { _right = value; } }
        public int Bottom { get { return _bottom; } set { _bottom = value; } }

        /// <summary>
        /// The common value when all four sides are equal, otherwise -1.
        /// </summary>
        public int All
        {
            get { return (_left == _top && _top == _right && _right == _bottom) ? _left : -1; }
            set { _left = _top = _right = _bottom = value; }
        }

        public int Horizontal { get { return _left + _right; } }
        public int Vertical { get { return _top + _bottom; } }

        public static bool operator ==(Padding a, Padding b)
        {
            return a._left == b._left && a._top == b._top && a._right == b._right && a._bottom == b._bottom;
        }

        public static bool operator !=(Padding a, Padding b)
        {
            return !(a == b);
        }

        public bool Equals(ref Padding other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Padding && this == (Padding)obj;
        }

        public override int GetHashCode()
        {
            return _left ^ (_top << 8) ^ (_right << 16) ^ (_bottom << 24);
        }

        public override string ToString()
        {
            return string.Format("{{Left={0},Top={1},Right={2},Bottom={3}}}", _left, _top, _right, _bottom);
        }
    }
}
