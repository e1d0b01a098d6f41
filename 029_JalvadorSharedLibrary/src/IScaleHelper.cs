/*
 * Declares a bounded scale with methods giving the next larger or smaller value.
 */
namespace Jalvador.SharedLibrary
{
    public interface IScaleHelper
    {
        double Min
        {
            get;
        }

        double Max
        {
            get;
        }

        double Increase(double oldValue);

        double Decrease(double oldValue);
    }
}
