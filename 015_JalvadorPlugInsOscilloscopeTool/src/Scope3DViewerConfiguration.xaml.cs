/*
 * A WPF control that previews 3D view settings using a fixed set of synthetic traces.
 * InitFromSettings creates a private ScopeView and copies the settings into the 3D view, and the
 * Loaded handler attaches the 3D engine to that ScopeView only if it exists. InitScopeView applies
 * the viewer settings, loads 18 generated traces of 64 samples each and switches the view to
 * Settings mode, so it does nothing unless InitFromSettings ran first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xaml;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    /// <summary>
    /// Interaction logic for Scope3DViewerConfiguration.xaml
    /// </summary>
    public partial class Scope3DViewerConfiguration : UserControl
    {
        ScopeView _scopeView;
        double?[][] _traceData;
             
        public Scope3DViewerConfiguration()
        {
            InitializeComponent();

            Loaded += delegate { if (_scopeView != null) __3DView.Load3DEngine(_scopeView); };
            Unloaded += delegate { __3DView.Unload3DEngine(); };
        }
        
        public void InitFromSettings(Scope3DViewSettings settings)
        {
            _scopeView = new ScopeView();
            __3DView.Settings.ValueAssign(settings);
        }

        private void PrepareTraceData()
        {
            if (_traceData == null)
            {
                // Generated once and cached. Entries 3, 4, 5, 10 and 11 are never written and stay
                // null, while the others in those arrays are filled for every k.
                _traceData = new double?[18][];
                for (int traceIndex = 0; traceIndex < _traceData.Length; traceIndex++)
                    _traceData[traceIndex] = new double?[64];

                for(int k=0;k<64;k++)
                {
                    // Over k from 0 to 63, traces 0 and 1 trace a circle of radius 4: k=0 gives
                    // (-4, 0) and k=16 gives (0, 4).
                    _traceData[0][k] = -4.0 * Math.Cos(Math.PI * k/32);
                    _traceData[1][k] = 4.0* Math.Sin(Math.PI * k/32);
                    _traceData[2][k] = -1.0 * Math.Cos(Math.PI * k/64);
                    _traceData[6][k] = -4.0 * Math.Cos(Math.PI * k/32);
                    _traceData[7][k] = 4 * Math.Sin(Math.PI * k/32);
                    _traceData[8][k] = 3 - 1.0 * Math.Cos(Math.PI * k/64);
                    _traceData[9][k] = -1.0 * Math.Cos(Math.PI * k/32);
                    _traceData[12][k] = -4.0 * Math.Cos(Math.PI * k/32);
                    _traceData[13][k] = 4 * Math.Sin(Math.PI * k/32);
                    _traceData[14][k] = -3 - 1.0 * Math.Cos(Math.PI * k/64);
                    _traceData[15][k] = 0.0;
                    _traceData[16][k] = 0.0;
                    // This uses integer division: k=1 gives 180 - 5 = 175, and k=32 gives 0.
                    _traceData[17][k] = 180 - 360 * k / 64;
                }
            }
        }


        public void InitScopeView(ViewerSettings viewerSettings)
        {
            var view2D = _scopeView;
            if (view2D == null) return;

            // The viewer settings are passed through XML, wrapped in a Settings element, before
            // the ScopeView reads them.
            _scopeView.Settings.FromXML(new System.Xml.Linq.XElement("Settings", viewerSettings.ToXML()));
            
            PrepareTraceData();

            view2D.RemoveTraces();
            for (int i = 0; i < _traceData.Length; i++)
            {
                var trace = view2D.AddNewTrace();
                // Every trace gets a range of 1 and an offset of 0, and its block size is set to
                // the length of its data.
                trace.Range = 1;
                trace.Offset = 0;
                double?[] traceValues = _traceData[i];
                trace.SamplesPerBlock = traceValues.Length;
                trace.Values.SetActiveRange(traceValues, 0, 0, traceValues.Length);
            }
            view2D.Mode = ViewMode.Settings;
        }


        internal void Reset()
        {
            __3DView.Settings.Reset();
        }

        public void Unload()
        {
            _scopeView.Unload();
        }
    }
}
