/*
 * Adds range bounds as strings, string value validation and a default-range check to the default
 * value.
 */
namespace Jalvador.SharedLibrary.XSD
{
public partial interface valueInfo_i : defaultValueInfo_i{
    string rangeAsString { get; }
    string minAsString { get; }
    string maxAsString { get; }
    
    bool IsValidValue(string value);

    bool IsDefaultRange();
}
}
