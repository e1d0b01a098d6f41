/*
 * Something shown as a document location, with an icon key, name, location object and template,
 * which can be selected or aimed at a document control.
 */
using System.Windows;

namespace Jalvador.SharedLibrary.Interfaces
{
  public interface ILocationPresentation
  {
    ResourceKey DocumentIconKey { get; }
    string DocumentName { get; }
    object DocumentLocation { get; }
    bool Select();
    void AttemptTarget(IDocumentControl dc);
    DataTemplate DocumentLocationTemplate { get; }
  }
}
