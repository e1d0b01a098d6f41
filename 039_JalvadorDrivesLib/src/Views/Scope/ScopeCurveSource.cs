/*
 * Builds one curve per configured scope channel over a shared capture buffer, then forwards data
 * updates, time/frequency switches and disposal to every curve it built. Curves are created only
 * in the constructor; Update and DisplayInTimeDomain only forward to the curves that already
 * exist.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using Jalvador.ProfilesLib.Logic;
using Jalvador.DrivesLib.Properties;
using Jalvador.ProfilesLib.Views;
using static Jalvador.DrivesLib.Models.Component_Scope;

using JalvadorColor = System.Drawing.Color;

namespace Jalvador.DrivesLib.Views.Scope
{
    public class ScopeCurveSource : ICurveSource, IDisposable
    {
        private ScopeConfig _config;
        private ObservableCollection<ScopeCurve> _curves = new ObservableCollection<ScopeCurve>();

        public ScopeCurveSource(double[] lastCaptureData, ScopeConfig config)
        {
            _config = config;
            // With a null config no curves are built, so Curves is empty and Update and
            // DisplayInTimeDomain do nothing.
            if (_config != null)
            {
                // Counts from 0 in the order of _config.Channels and is passed to each curve
                // together with its channel ID.
                uint i = 0;
                foreach (var channel in _config.Channels)
                {
                    // Each curve gets its own Clone of the identity transform instead of the
                    // shared Identity instance.
                    _curves.Add(new ScopeCurve(channel.ID, i,_config, CoordTransform.Identity.Clone(false, false) as CoordTransform,
                                               lastCaptureData, channel.PlotSettings, this));
                    ++i;
                }
            }
        }

        public void Dispose()
        {
            if (_curves != null)
            {
                foreach (var curve in _curves)
                {
                    curve.Dispose();
                }
                _curves.Clear();
                // Dispose must be the last call: afterwards _curves is null, so a later Update,
                // DisplayInTimeDomain or enumeration of Curves would throw.
                _curves = null;
                _config = null;
            }
        }

        public void Update(double[] lastCaptureData)
        {
            foreach (var curve in _curves)
            {
                curve.Update(lastCaptureData);
            }
        }

        public void DisplayInTimeDomain(bool timeDomain)
        {
            foreach (var curve in _curves)
            {
                curve.DisplayInTimeDomain(timeDomain);
            }
        }

        public IEnumerable<ICurve> Curves
        {
            get { return _curves; }
        }
    }
}
