/*
 * Partial interface exposing an item's default value as a string.
 */
namespace Jalvador.SharedLibrary.XSD
{
public partial interface defaultValueInfo_i {
    string defaultAsString { get; }
}
}
