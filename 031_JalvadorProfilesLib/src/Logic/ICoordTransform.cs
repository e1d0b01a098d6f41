/*
 * Contract for converting a point in place between two coordinate spaces, in both directions, with
 * configurable cloning.
 */
using System;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Logic
{
    public interface ICoordTransform : IXmlSerializable
    {
        void Convert(ref double x, ref double y);
        void ConvertBack(ref double x, ref double y);
        ICoordTransform Clone(bool readOnly = false, bool flipped = false);
    }
}
