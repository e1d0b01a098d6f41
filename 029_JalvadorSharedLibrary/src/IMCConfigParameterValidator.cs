/*
 * Checks one config parameter and returns whether it passes.
 */
namespace Jalvador.SharedLibrary
{
    public interface IMCConfigParameterValidator
    {
        bool Validate(IMCConfigParameter parameter);
    }
}
