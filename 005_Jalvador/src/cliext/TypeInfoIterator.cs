/*
 * Provides the writable random-access iterator over a ContainerAccess of U2C_TypeInfo entries,
 * usable directly and through the STL/CLR interfaces, and convertible to and from
 * ContainerRandomAccessIterator. Its state is just a container and an offset bounded to 0 through
 * _Mysize inclusive, with _Mysize as the end position. Moves beyond that range throw
 * InvalidOperationException and leave the offset unchanged. get_ref and the indexer setter return
 * or assign into the container slot, and the ==, != and ++ operator methods let code iterate with
 * typed TypeInfoIterator values.
 */
using System;
using System.Runtime.InteropServices;
using Jalvador.U2C;

namespace cliext
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct TypeInfoIterator: Microsoft.VisualC.StlClr.Generic.IRandomAccessIterator<U2C_TypeInfo>
    {
        internal cliext.impl.ContainerAccess _Mycont;
        internal int _Myoffset;

        /// <summary>
        /// Takes container and position from a ContainerRandomAccessIterator; the cast throws if
        /// its container is not a ContainerAccess.
        /// </summary>
        public TypeInfoIterator(Microsoft.VisualC.StlClr.Generic.ContainerRandomAccessIterator<U2C_TypeInfo> _Right)
        {
            _Mycont = (cliext.impl.ContainerAccess)(_Right.container());
            _Myoffset = (System.Int32)(_Right.get_bias());
        }

        public TypeInfoIterator(cliext.impl.ContainerAccess _Cont, System.Int32 _Offset)
        {
            _Mycont = _Cont;
            _Myoffset = _Offset;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void op_Implicit(ref Microsoft.VisualC.StlClr.Generic.ContainerRandomAccessIterator<U2C_TypeInfo> s)
        {
            s = new Microsoft.VisualC.StlClr.Generic.ContainerRandomAccessIterator<U2C_TypeInfo>(
                (Microsoft.VisualC.StlClr.Generic.IRandomAccessContainer<U2C_TypeInfo>)_Mycont, _Myoffset);
        }

        public System.Int32 get_bias()
        {
            return _Myoffset;
        }

        public object get_node() { return null; }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool valid()
        {
            // The end offset _Mysize is valid; only offsets outside 0 through _Mysize are not.
            return _Mycont != null && 0 <= _Myoffset && _Myoffset <= _Mycont._Mysize;
        }

        public object container()
        {
            return _Mycont;
        }

        public void next()
        {
            // Example: with _Mysize 2 and offset 2 (the end), the step to 3 throws and leaves the
            // iterator at the end.
            System.Int32 _Newoff = _Myoffset + 1;

            if (!(0 <= _Newoff && _Newoff <= _Mycont._Mysize))
            {
                throw new System.InvalidOperationException();
            }

            _Myoffset = _Newoff;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool equal_to(ref TypeInfoIterator _Right)
        {
            // The typed overload compares fields directly; an iterator from another container, or
            // a null container, throws ArgumentException rather than giving false.
            if (_Mycont != null && _Mycont == (cliext.impl.ContainerAccess)(_Right._Mycont))
            {
                return _Myoffset == _Right._Myoffset;
            }

            throw new System.ArgumentException();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool equal_to(Microsoft.VisualC.StlClr.Generic.IInputIterator<U2C_TypeInfo> _Right)
        {
            if (_Mycont != null && _Mycont == (_Right.container()))
            {
                // The node check matters only for interface arguments, since this type never has a
                // node.
                return  (_Myoffset == _Right.get_bias()) && (_Right.get_node() == null);
            }

            throw new System.ArgumentException();
        }

        public ref U2C_TypeInfo get_cref()
        {
            System.Int32 _Pos = _Myoffset;
            return ref _Mycont.at(_Pos);
        }

        /// <summary>
        /// Returns the same slot as get_cref, but as the writable reference used by dereference,
        /// the indexer setter and IOutputIterator.
        /// </summary>
        public ref U2C_TypeInfo get_ref()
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

        public System.Int32 move(System.Int32 _Offset)
        {
            // Example: from offset 3 with _Mysize 5, move(2) reaches 5 and returns it; move(-4)
            // gives -1, throws, and keeps offset 3.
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
                // Signed: an iterator at 1 measured against one at 4 gives -3.
                return _Myoffset - _Right.get_bias();
            }

            throw new System.ArgumentException();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool less_than(Microsoft.VisualC.StlClr.Generic.IRandomAccessIterator<U2C_TypeInfo> _Right)
        {
            if (_Mycont != null && _Mycont == (_Right.container()))
            {
                // Strict ordering by offset, so equal positions give false.
                return _Myoffset < _Right.get_bias();
            }

            throw new System.ArgumentException();
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static ref U2C_TypeInfo op_PointerDereference(ref TypeInfoIterator _Left)
        {
            return ref _Left.get_ref();
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static TypeInfoIterator op_Increment(ref TypeInfoIterator _Left)
        {
            // Pre-increment: advances _Left in place through next, so it throws at the end, and
            // returns the advanced copy.
            _Left.next();
            return _Left;
        }

        [System.Runtime.CompilerServices.SpecialName]
        [return: MarshalAs(UnmanagedType.U1)]
        public bool op_Equality(ref TypeInfoIterator _Right)
        {
            return equal_to(ref _Right);
        }

        [System.Runtime.CompilerServices.SpecialName]
        [return: MarshalAs(UnmanagedType.U1)]
        public bool op_Inequality(ref TypeInfoIterator _Right)
        {
            // Inequality is the negation of the typed equal_to, so it too throws for iterators of
            // different containers.
            return !(equal_to(ref _Right));
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static TypeInfoIterator op_Addition(ref TypeInfoIterator _Left, System.Int32 _Right)
        {
            // Advances a copy; _Left keeps its offset.
            TypeInfoIterator _Tmp = _Left;
            _Tmp.move((System.Int32)(_Right));
            return _Tmp;
        }

        public U2C_TypeInfo this[System.Int32 _Pos]
        {
            get
            {
                // Both accessors use a fresh iterator at this offset plus _Pos, so the bounds
                // check in move applies and this iterator stays where it is.
                TypeInfoIterator _It = new TypeInfoIterator(_Mycont, _Myoffset);
                _It.move(_Pos);
                TypeInfoIterator _Tmp = _It;
                return _Tmp.get_ref();
            }
            set
            {
                TypeInfoIterator _It = new TypeInfoIterator(_Mycont, _Myoffset);
                _It.move(_Pos);
                TypeInfoIterator _Tmp = _It;
                // Assigns through the reference, replacing the entry stored in the container slot.
                _Tmp.get_ref() = value;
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
            return ref get_ref();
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
