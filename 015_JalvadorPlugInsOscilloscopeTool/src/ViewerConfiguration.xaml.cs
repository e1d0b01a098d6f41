using System;
using System.Windows.Controls;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    /// <summary>
    /// The viewer page of the scope settings: the 2D view's settings beside a preview that draws
    /// sample traces with them.
    /// </summary>
    public partial class ViewerConfiguration : UserControl
    {
        public ViewerConfiguration()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The preview starts with a copy of the given settings; the dialog's caller reads them back
        /// from __ScopeView.Settings.
        /// </summary>
        public void InitFromSettings(ViewerSettings settings)
        {
            __ScopeView.Settings.ValueAssign(settings);
            __ScopeView.Load();
            InitScopeView();
        }

        internal void Reset()
        {
            __ScopeView.Settings.Reset();
        }

        /// <summary>
        /// Fills the preview with two sample traces over one screen: a sine and its cosine, 64
        /// samples each.
        /// </summary>
        public void InitScopeView()
        {
            var view = __ScopeView;
            view.RemoveTraces();
            view.RemoveCursors();
            view.Mode = ViewMode.Yt;
            view.FitToDisplay = true;
            const int samples = 64;
            view.PointsPerDivision = samples / view.GridCount + 1;
            for (int i = 0; i < 2; i++)
            {
                var values = new double?[samples];
                for (int k = 0; k < samples; k++)
                    values[k] = 0.4 * (i == 0 ? Math.Sin(2 * Math.PI * k / samples) : Math.Cos(2 * Math.PI * k / samples));
                var trace = view.AddNewTrace();
                trace.Range = 1;
                trace.IsVisible = true;
                trace.SamplesPerBlock = samples;
                trace.Values.SetActiveRange(values, 0, 0, samples);
            }
            var cursor = view.AddNewCursor();
            cursor.TraceIndex = 0;
            cursor.ResetPosition();
            view.RenderView();
        }
    }
}
