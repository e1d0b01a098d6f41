/*
 * Four request objects, one for each motion quantity, each passing itself to the matching Return
 * method of an IPointModel<T>. The model therefore chooses what to produce from the type of
 * request it receives.
 */
using Jalvador.SharedLibrary;
using Jalvador.BaseLib;
using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Models
{
    #region Base Request Class - PointViewModelRequest

    public class PositionRequest<T> : IPointModelRequest<T>
    {
        /// <summary>
        /// The method is virtual, so a subclass can send the request to a different Return method.
        /// </summary>
        public virtual T Request(IPointModel<T> model)
        {
            return model.ReturnPosition(this);
        }
    }

    public class SpeedRequest<T> : IPointModelRequest<T>
    {
        public virtual T Request(IPointModel<T> model)
        {
            return model.ReturnSpeed(this);
        }
    }

    public class AccelerationRequest<T> : IPointModelRequest<T>
    {
        public virtual T Request(IPointModel<T> model)
        {
            return model.ReturnAcceleration(this);
        }
    }

    public class JerkRequest<T> : IPointModelRequest<T>
    {
        public virtual T Request(IPointModel<T> model)
        {
            return model.ReturnJerk(this);
        }
    }

    #endregion
}
