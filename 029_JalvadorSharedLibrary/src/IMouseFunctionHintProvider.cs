/*
 * Supplies three hint strings for the mouse, one per property.
 */
namespace Jalvador.SharedLibrary
{
    public interface IMouseFunctionHintProvider
    {
        string LMBHint { get; }
        string RMBHint { get; }
        string MMBHint { get; }
    }
}
