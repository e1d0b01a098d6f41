/*
 * List of image and text pairs, with a constructor that presets the list's capacity.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Jalvador.SharedLibrary.Interfaces
{
    public class LocationPathRepresentation : List<Tuple<ImageSource, string>>
    {
        public LocationPathRepresentation(int capacity) : base(capacity) {; }
    }
}
