/*
 * List of resource-key and text pairs, with a constructor that presets the capacity.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Jalvador.SharedLibrary.Interfaces
{
    public class IconAndStringChain : List<Tuple<ResourceKey, String>>
    {
        public IconAndStringChain(int capacity) : base(capacity) {; }
    }
}
