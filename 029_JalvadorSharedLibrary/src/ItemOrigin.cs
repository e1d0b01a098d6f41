using System.Linq;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Records where a project item came from. Imported items came from another project.
  /// </summary>
  public enum ItemOrigin
  {
    /// <summary>
    /// Either New or Imported from XML or Raw Text
    /// </summary>
    New,
    /// <summary>
    /// The cam generator's name for an item the user creates: a new item
    /// </summary>
    User = New,
    /// <summary>
    /// Imported from existing project
    /// </summary>
    Imported,
    /// <summary>
    /// The IEC plug-in's names: an item made by the user is New, one read from a file Imported.
    /// </summary>
    Default = New,
    FromFile = Imported
  }
}
