/*
 * Two interfaces that take each other: a request receives a model, and each Return method of a
 * model receives a request, all yielding T.
 */
namespace Jalvador.ProfilesLib.Models
{
    public interface IPointModelRequest<T>
    {
        T Request(IPointModel<T> model);
    }

    public interface IPointModel<T>
    {
        T ReturnPosition(IPointModelRequest<T> request);
        T ReturnSpeed(IPointModelRequest<T> request);
        T ReturnAcceleration(IPointModelRequest<T> request);
        T ReturnJerk(IPointModelRequest<T> request);
    }

}
