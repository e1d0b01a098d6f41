/*
 * Steps through lines with MoveNext, exposing each line's index, offset and text.
 */
namespace Jalvador.SharedLibrary.Interfaces
{
  public interface ILineIterator
  {
    int LineIndex { get; }
    int Offset { get; }
    string Text { get; }
    bool MoveNext();
  }
}
