using System;
using System.Collections.Generic;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.ProfilesLib.Views
{
    /// <summary>
    /// Interface for plotting curves from an associated model. It should be safe to create
    /// a new curve source after the model has changed and destroy the old one.
    /// 
    /// This interface is designed to allow creation of a new Curve set when a representation
    /// needs to be updated without any stale pointers retained.
    /// </summary>
    public interface ICurveSource : IDisposable
    {
        /// <summary>
        /// Curves here belong to this source and go away when it is disposed, so make a new source
        /// after a model change instead of keeping old curves.
        /// </summary>
        IEnumerable<ICurve> Curves { get; }
    }
}
