/*
 * Callback that writes one name and value pair, both given as strings.
 */
namespace Jalvador.SharedLibrary
{
  public delegate void WritePair(string name, string value);
}
