/*
 * A compile-check result carrying a location, a severity type and message text.
 */
namespace Jalvador.SharedLibrary.Interfaces
{
  public interface ICompileCheckEntry : ILocationPresentation
  {
    CompileCheckEntryType Type { get; }
    string Info { get; }
  }
}
