using System;
using System.Collections.Generic;

namespace Jalvador.ProfilesLib.Models
{
    /// <summary>
    /// public interface representing a stream/collection of curves are any other stream/collection is provided in ProfileModel.
    /// When the curve collection changes, 2D plots need to be updated. This interface provides
    /// the required event to indicate the curve stream has changed (the whole stream, not the
    /// curves within it, which are covered by the families of IPointsModel events), and
    /// the public property to access the curves themselves.
    /// </summary>
    public interface ICurveContainer
    {
        /// <summary>
        /// Raised when the whole collection is replaced, not when a single curve changes.
        /// </summary>
        event EventHandler CurvesChanged;
        /// <summary>
        /// Subscribers are expected to read this again after CurvesChanged, rather than keep an
        /// earlier enumeration.
        /// </summary>
        IEnumerable<Curve> Curves { get; }
    }

}
