/*
 * Declares anything whose selected state can be read and set.
 */
namespace Jalvador.SharedLibrary
{
    public interface ISelectable
    {
        bool IsSelected
        {
            get;
            set;
        }
    }
}
