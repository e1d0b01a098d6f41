/*
 * Editor change that can be reversed and reapplied, with a name.
 */
namespace Jalvador.HMIComponents.Editor.Undo
{
  public interface IUndoAction
  {
    void Undo();
    void Redo();
    string Name { get; }
  }
}
