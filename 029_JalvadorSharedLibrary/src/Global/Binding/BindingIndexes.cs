/*
 * Plain mutable record of one binding's start index, number of indexes and bit index (-1 for a
 * whole index), used to exclude bindings from duplicate address checks.
 */
using System;
using System.Runtime.CompilerServices;

namespace Jalvador.SharedLibrary.Global.Binding
{
    public class BindingIndexes
    {
        public int Index { get; set; }

        public int Size { get; set; }

        public int BitIndex { get; set; }

        public BindingIndexes(int index, int size, int bitindex)
        {
            this.Index = index;
            this.Size = size;
            this.BitIndex = bitindex;
        }
    }
}
