/*
 * Supplies the one curve that a watch display draws for a view model. The curve starts empty, with
 * an auto-scaled plot setting and an identity transform, and Update replaces its points with the
 * latest buffer contents on each redraw.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Ink;
using Jalvador.BaseLib;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Views;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Curve source for communications watch plots.
    /// </summary>
    public class CommunicationsWatchCurveSource : ICurveSource
    {
        /// <summary>
        /// The only curve of this source; it is null after Dispose.
        /// </summary>
        private CommunicationsWatchCurve _curve;

        #region Constructor ==========================================

        /// <summary>
        /// Constructor, stuff the curves into a list.
        /// </summary>
        public CommunicationsWatchCurveSource(Point?[] lastCaptureData, uint dataIndex)
        {
            PlotScaleSetting setting = new PlotScaleSetting("CommunicationsWatch", 1, "Auto", "Min", "Max");
            // dataIndex picks the curve slot, which the view models cycle through 0 to 3.
            _curve = new CommunicationsWatchCurve(dataIndex, CoordTransform.Identity.Clone(false, false) as CoordTransform, lastCaptureData, setting, this);
        }

        #endregion Constructor ============================================

        #region ICurveSource Members

        public IEnumerable<ICurve> Curves
        {
            get
            {
                // Each call returns a new one-element array that holds the same curve.
                return new CommunicationsWatchCurve[1] { _curve };
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            if (_curve != null)
            {
                _curve.Dispose();
                _curve = null;
            }
        }

        #endregion

        #region Update =====================================================================

        public void Update(Point?[] lastCaptureData)
        {
            // The array may contain nulls, which mark gaps in the samples.
            _curve.Update(lastCaptureData);
        }

        #endregion
    }
}
