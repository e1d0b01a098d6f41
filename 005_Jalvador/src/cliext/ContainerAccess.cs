using System;
using Jalvador.U2C;

namespace cliext.impl
{
    /// <summary>
    /// Storage of a vector of U2C_TypeInfo as the iterators reach it: an array whose first _Mysize
    /// elements are in use.
    /// </summary>
    internal class ContainerAccess
    {
        internal U2C_TypeInfo[] _Myarray = new U2C_TypeInfo[0];
        internal int _Mysize;

        /// <summary>
        /// Positions 0 to _Mysize - 1 are elements; any other (the end included) throws.
        /// </summary>
        public ref U2C_TypeInfo at(System.Int32 _Pos)
        {
            if (_Pos < 0 || _Pos >= _Mysize)
            {
                throw new ArgumentOutOfRangeException("_Pos");
            }

            return ref _Myarray[_Pos];
        }
    }
}
