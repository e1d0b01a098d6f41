/*
 * Declares an action applied to and reverted on a context, each step reporting success.
 */
namespace Jalvador.SharedLibrary
{
    public interface IUndoableAction<T>
    {
        bool Do(T context);
        bool Undo(T context);
    }
}
