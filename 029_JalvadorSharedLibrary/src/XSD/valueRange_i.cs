/*
 * Typed minimum, maximum and default of a value range.
 */
namespace Jalvador.SharedLibrary.XSD
{
public partial interface valueRange_i<T> {
    T min { get; }
    T max { get; }
    T @default { get; }
}
}
