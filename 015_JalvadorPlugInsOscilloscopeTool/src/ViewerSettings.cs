using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Jalvador.BaseLib;
using DrawingColor = System.Drawing.Color;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    /// <summary>
    /// Settings of the 2D scope view: line thicknesses and colours, the trace and cursor colours and
    /// the length of the recent parameter list. As in Scope3DViewSettings, every public read-write
    /// property with a DefaultValue is reset, copied and saved generically; the two colour lists
    /// are saved as their own elements.
    /// </summary>
    public class ViewerSettings : NotifyPropertyChangedBase
    {
        const String _keyViewerSettings = "ViewerSettings";
        const String _keyTraceColors = "TraceColors";
        const String _keyCursorColors = "CursorColors";

        static readonly DrawingColor[] s_defaultTraceColors =
        {
            DrawingColor.Yellow, DrawingColor.Cyan, DrawingColor.Magenta, DrawingColor.Lime,
            DrawingColor.Orange, DrawingColor.DeepSkyBlue, DrawingColor.Red, DrawingColor.White,
        };

        static readonly DrawingColor[] s_defaultCursorColors =
        {
            DrawingColor.LightGreen, DrawingColor.LightPink, DrawingColor.LightBlue, DrawingColor.Khaki,
        };

        bool Set<T>(ref T field, T value, string name)
        {
            if (Equals(field, value))
                return false;
            field = value;
            NotifyPropertyChanged(name);
            return true;
        }

        [DefaultValue(10)]
        public int NumRecentParamNames { get { return _numRecentParamNames; } set { Set(ref _numRecentParamNames, value, nameof(NumRecentParamNames)); } }
        private int _numRecentParamNames;

        [DefaultValue(1.0f)]
        public Single sizeTrace { get { return _sizeTrace; } set { Set(ref _sizeTrace, value, nameof(sizeTrace)); } }
        private Single _sizeTrace;

        [DefaultValue(3.0f)]
        public Single sizeDataPoint { get { return _sizeDataPoint; } set { Set(ref _sizeDataPoint, value, nameof(sizeDataPoint)); } }
        private Single _sizeDataPoint;

        [DefaultValue(1.0f)]
        public Single sizeGrid { get { return _sizeGrid; } set { Set(ref _sizeGrid, value, nameof(sizeGrid)); } }
        private Single _sizeGrid;

        [DefaultValue(1.0f)]
        public Single sizeAxis { get { return _sizeAxis; } set { Set(ref _sizeAxis, value, nameof(sizeAxis)); } }
        private Single _sizeAxis;

        [DefaultValue(typeof(DrawingColor), "64, 64, 64")]
        public DrawingColor clrGrid { get { return _clrGrid; } set { Set(ref _clrGrid, value, nameof(clrGrid)); } }
        private DrawingColor _clrGrid;

        [DefaultValue(typeof(DrawingColor), "128, 128, 128")]
        public DrawingColor clrAxis { get { return _clrAxis; } set { Set(ref _clrAxis, value, nameof(clrAxis)); } }
        private DrawingColor _clrAxis;

        [DefaultValue(typeof(DrawingColor), "White")]
        public DrawingColor clrEndPoint { get { return _clrEndPoint; } set { Set(ref _clrEndPoint, value, nameof(clrEndPoint)); } }
        private DrawingColor _clrEndPoint;

        /// <summary>
        /// Colour of trace n is TraceColors[n]; the list grows with default colours as traces are added.
        /// </summary>
        public ColorCollection TraceColors { get; } = new ColorCollection(s_defaultTraceColors);

        public ColorCollection CursorColors { get; } = new ColorCollection(s_defaultCursorColors);

        public ViewerSettings()
        {
            Reset();
        }

        /// <summary>
        /// Every property with a DefaultValue back to it; the colour lists keep their length, at their default colours.
        /// </summary>
        public void Reset()
        {
            foreach (PropertyDescriptor pd in _properties)
            {
                if (pd.IsReadOnly || !pd.CanResetValue(this))
                    continue;
                pd.ResetValue(this);
            }
            TraceColors.ResetAll(TraceColors.Count);
            CursorColors.ResetAll(CursorColors.Count);
        }

        public void ValueAssign(ViewerSettings other)
        {
            foreach (PropertyDescriptor pd in _properties)
            {
                if (pd.IsReadOnly)
                    continue;
                pd.SetValue(this, pd.GetValue(other));
            }
            TraceColors.Copy(other.TraceColors);
            CursorColors.Copy(other.CursorColors);
        }

        /// <summary>
        /// Values that differ from their defaults, as invariant strings, and the colour lists.
        /// </summary>
        public XElement ToXML()
        {
            var xeSettings = new XElement(_keyViewerSettings);
            foreach (PropertyDescriptor pd in _properties)
            {
                if (pd.IsReadOnly || !pd.ShouldSerializeValue(this))
                    continue;
                object v = pd.GetValue(this);
                if (v != null)
                    xeSettings.Add(new XElement(pd.Name, TypeDescriptor.GetConverter(pd.PropertyType).ConvertToInvariantString(v)));
            }
            xeSettings.Add(TraceColors.ToXML(_keyTraceColors), CursorColors.ToXML(_keyCursorColors));
            return xeSettings;
        }

        /// <summary>
        /// Reads the settings element among the children of xeContent; what it lacks is at its default.
        /// </summary>
        public void FromXML(XElement xeContent)
        {
            Reset();
            XElement xes = xeContent.Element(_keyViewerSettings);
            if (xes == null)
                return;
            foreach (XElement xeSetting in xes.Elements())
            {
                try
                {
                    if (xeSetting.Name == _keyTraceColors)
                        TraceColors.FromXML(xeSetting);
                    else if (xeSetting.Name == _keyCursorColors)
                        CursorColors.FromXML(xeSetting);
                    else
                    {
                        PropertyDescriptor pd = _properties.OfType<PropertyDescriptor>().FirstOrDefault(p => p.Name == xeSetting.Name);
                        if (pd != null && !pd.IsReadOnly)
                            pd.SetValue(this, TypeDescriptor.GetConverter(pd.PropertyType).ConvertFromInvariantString(xeSetting.Value));
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private static readonly PropertyDescriptorCollection _properties = TypeDescriptor.GetProperties(typeof(ViewerSettings));
    }
}
