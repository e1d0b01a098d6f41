/*
 * Provides a read-only random-access iterator over a ContainerAccess holding U2C_TypeInfo entries,
 * for use through the STL/CLR iterator interfaces. Its whole state is the container and an integer
 * offset. Every move keeps the offset within 0 to _Mysize inclusive, where _Mysize is the
 * one-past-the-end position, and otherwise throws InvalidOperationException without changing the
 * offset. Comparisons and distance only work between iterators on the same container. Reads go
 * through get_cref, and the writable get_ref of IOutputIterator throws, which keeps the iterator
 * read-only.
 */
using System;
using System.Runtime.InteropServices;
using Jalvador.U2C;

namespace cliext
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct ReadOnlyVectorIterator: Microsoft.VisualC.StlClr.Generic.IRandomAccessIterator<U2C_TypeInfo>
    {
        internal cliext.impl.ContainerAccess _Mycont;
        internal int _Myoffset;

        public ReadOnlyVectorIterator(cliext.impl.ContainerAccess _Cont, System.Int32 _Offset)
        {
            _Mycont = _Cont;
            _Myoffset = _Offset;
        }

        public System.Int32 get_bias()
        {
            return _Myoffset;
        }

        /// <summary>
        /// There is no node-based storage, so the node is always null; equal_to relies on this when
        /// matching against another iterator.
        /// </summary>
        public object get_node() { return null; }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool valid()
        {
            // An offset equal to _Mysize counts as valid because it is the end position.
            return _Mycont != null && 0 <= _Myoffset && _Myoffset <= _Mycont._Mysize;
        }

        public object container()
        {
            return _Mycont;
        }

        public void next()
        {
            // Example: with _Mysize 3, offset 2 advances to 3 (the end); a further next would give
            // 4 and throws, leaving the offset at 3.
            System.Int32 _Newoff = _Myoffset + 1;

            if (!(0 <= _Newoff && _Newoff <= _Mycont._Mysize))
            {
                throw new System.InvalidOperationException();
            }

            _Myoffset = _Newoff;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool equal_to(Microsoft.VisualC.StlClr.Generic.IInputIterator<U2C_TypeInfo> _Right)
        {
            // Iterators from different containers, or with a null container, cannot be compared
            // and throw ArgumentException instead of returning false.
            if (_Mycont != null && _Mycont == (_Right.container()))
            {
                // Equal only when the offsets match and the other iterator is also node-less.
                return  (_Myoffset == _Right.get_bias()) && (_Right.get_node() == null);
            }

            throw new System.ArgumentException();
        }

        public ref U2C_TypeInfo get_cref()
        {
            System.Int32 _Pos = _Myoffset;
            return ref _Mycont.at(_Pos);
        }

        public void prev()
        {
            System.Int32 _Newoff = _Myoffset - 1;

            if (!(0 <= _Newoff && _Newoff <= _Mycont._Mysize))
            {
                throw new System.InvalidOperationException();
            }

            _Myoffset = _Newoff;
        }

        /// <summary>
        /// Returns the new offset. Example: from offset 1 with _Mysize 4, move(3) gives 4, while
        /// move(-2) gives -1 and throws.
        /// </summary>
        public System.Int32 move(System.Int32 _Offset)
        {
            System.Int32 _Newoff = _Myoffset + _Offset;

            if (!(0 <= _Newoff && _Newoff <= _Mycont._Mysize))
            {
                throw new System.InvalidOperationException();
            }

            _Myoffset = _Newoff;
            return _Newoff;
        }

        public System.Int32 distance(Microsoft.VisualC.StlClr.Generic.IRandomAccessIterator<U2C_TypeInfo> _Right)
        {
            if (_Mycont != null && _Mycont == (_Right.container()))
            {
                // Signed difference of offsets: offsets 5 and 2 give 3, and swapping them gives
                // -3.
                return _Myoffset - _Right.get_bias();
            }

            throw new System.ArgumentException();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool less_than(Microsoft.VisualC.StlClr.Generic.IRandomAccessIterator<U2C_TypeInfo> _Right)
        {
            if (_Mycont != null && _Mycont == (_Right.container()))
            {
                return _Myoffset < _Right.get_bias();
            }

            throw new System.ArgumentException();
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static ref U2C_TypeInfo op_PointerDereference(ref ReadOnlyVectorIterator _Left)
        {
            return ref _Left.get_cref();
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static ReadOnlyVectorIterator op_Addition(ref ReadOnlyVectorIterator _Left, System.Int32 _Right)
        {
            // Moves a copy, so _Left keeps its position; an out-of-range sum throws before
            // anything is returned.
            ReadOnlyVectorIterator _Tmp = _Left;
            _Tmp.move((System.Int32)(_Right));
            return _Tmp;
        }

        public ref U2C_TypeInfo this[System.Int32 _Pos]
        {
            get
            {
                // Works on a fresh iterator so indexing never shifts this one; the returned
                // reference points into the container, not at the local copy.
                ReadOnlyVectorIterator _It = new ReadOnlyVectorIterator(_Mycont, _Myoffset);
                _It.move(_Pos);
                ReadOnlyVectorIterator _Tmp = _It;
                return ref _Tmp.get_cref();
            }
        }

        /// <summary>
        /// The explicit interface members below forward to the public ones.
        /// </summary>
        System.Int32 Microsoft.VisualC.StlClr.Generic.IBaseIterator<U2C_TypeInfo>.get_bias()
        {
            return _Myoffset;
        }

        object Microsoft.VisualC.StlClr.Generic.IBaseIterator<U2C_TypeInfo>.get_node()
        {
            return null;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        bool Microsoft.VisualC.StlClr.Generic.IBaseIterator<U2C_TypeInfo>.valid()
        {
            return valid();
        }

        object Microsoft.VisualC.StlClr.Generic.IBaseIterator<U2C_TypeInfo>.container()
        {
            return _Mycont;
        }

        void Microsoft.VisualC.StlClr.Generic.IBaseIterator<U2C_TypeInfo>.next()
        {
            next();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        bool Microsoft.VisualC.StlClr.Generic.IInputIterator<U2C_TypeInfo>.equal_to
            (Microsoft.VisualC.StlClr.Generic.IInputIterator<U2C_TypeInfo> _Right)
        {
            return equal_to(_Right);
        }

        ref U2C_TypeInfo Microsoft.VisualC.StlClr.Generic.IInputIterator<U2C_TypeInfo>.get_cref()
        {
            return ref get_cref();
        }

        ref U2C_TypeInfo Microsoft.VisualC.StlClr.Generic.IOutputIterator<U2C_TypeInfo>.get_ref()
        {
            // Write access is refused here, keeping the iterator read-only even through the
            // output-iterator interface.
            throw new System.InvalidOperationException();
        }

        void Microsoft.VisualC.StlClr.Generic.IBidirectionalIterator<U2C_TypeInfo>.prev()
        {
            prev();
        }

        System.Int32 Microsoft.VisualC.StlClr.Generic.IRandomAccessIterator<U2C_TypeInfo>.move
            (System.Int32 _Offset)
        {
            return move(_Offset);
        }

        System.Int32 Microsoft.VisualC.StlClr.Generic.IRandomAccessIterator<U2C_TypeInfo>.distance
            (Microsoft.VisualC.StlClr.Generic.IRandomAccessIterator<U2C_TypeInfo> _Right)
        {
            return distance(_Right);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        bool Microsoft.VisualC.StlClr.Generic.IRandomAccessIterator<U2C_TypeInfo>.less_than
            (Microsoft.VisualC.StlClr.Generic.IRandomAccessIterator<U2C_TypeInfo> _Right)
        {
            return less_than(_Right);
        }
    }
}
