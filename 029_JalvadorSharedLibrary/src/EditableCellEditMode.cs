/*
 * Chooses whether a cell enters edit mode on a single or a double click.
 */
namespace Jalvador.SharedLibrary
{
    public enum EditableCellEditMode
    {
        Click,
        DoubleClick
    }
}
