/*
 * Matches containers against a target of type T and navigates to it, optionally with a parameter.
 */
namespace Jalvador.SharedLibrary
{
    public interface INavigator<T>
    {
        bool IsTarget(object container, T target);
        bool NavigateTo(T target);
        bool NavigateTo(T target, object parameter);
    }
}
