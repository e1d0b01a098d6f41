/*
 * A named modifier with an editable value that can be cloned.
 */
namespace Jalvador.SharedLibrary
{
    public interface IMCConfigModifier
    {
        string Name { get; }
        string Value { get; set; }
        IMCConfigModifier Clone();
    }
}
