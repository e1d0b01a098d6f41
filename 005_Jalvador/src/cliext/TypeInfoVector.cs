using System;
using System.Collections;
using System.Collections.Generic;
using Jalvador.U2C;

namespace cliext
{
    /// <summary>
    /// cliext::vector of U2C_TypeInfo: the widget or object types of a context, in the order they
    /// were added. Enumerated read-only from begin to end.
    /// </summary>
    internal class TypeInfoVector : cliext.impl.ContainerAccess, IEnumerable<U2C_TypeInfo>
    {
        public System.Int32 size()
        {
            return _Mysize;
        }

        public void push_back(U2C_TypeInfo _Val)
        {
            if (_Mysize == _Myarray.Length)
            {
                Array.Resize(ref _Myarray, Math.Max(4, 2 * _Mysize));
            }

            _Myarray[_Mysize++] = _Val;
        }

        public void clear()
        {
            Array.Clear(_Myarray, 0, _Mysize);
            _Mysize = 0;
        }

        public TypeInfoIterator begin()
        {
            return new TypeInfoIterator(this, 0);
        }

        public TypeInfoIterator end()
        {
            return new TypeInfoIterator(this, _Mysize);
        }

        public IEnumerator<U2C_TypeInfo> GetEnumerator()
        {
            ReadOnlyVectorIterator _End = new ReadOnlyVectorIterator(this, _Mysize);
            for (ReadOnlyVectorIterator _It = new ReadOnlyVectorIterator(this, 0); !_It.equal_to(_End); _It.next())
            {
                yield return _It.get_cref();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
