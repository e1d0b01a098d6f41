/*
 * Two-way coordinate mapping that converts in place through ref arguments, can be cloned with
 * read-only and flip options, and is XML serializable.
 */
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Rendering
{
    public interface ICoordTransform : IXmlSerializable
    {
        void Convert(ref double x, ref double y);

        void ConvertBack(ref double x, ref double y);

        ICoordTransform Clone(bool readOnly, bool flipped);
    }
}
