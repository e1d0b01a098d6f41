/*
 * Holds the 3D view's material, light, display and size settings as change-notifying properties
 * whose defaults come from DefaultValue attributes. All bulk operations run through one static
 * PropertyDescriptorCollection. Reset returns writable properties to their defaults, ValueAssign
 * copies from another instance, and ToXML and FromXML store the values as invariant strings under
 * an element named View3DSettings. Every setter notifies only on a real change, so bulk operations
 * raise events just for the properties that differ.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Jalvador.BaseLib;
using DrawingColor = System.Drawing.Color;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    public class Scope3DViewSettings : NotifyPropertyChangedBase
    {
        /// <summary>
        /// ToXML returns an element with this name, while FromXML looks for it as a child of the
        /// element it is given, so callers must nest the result one level down.
        /// </summary>
        const String _keyView3DSettings = "View3DSettings";

        /// <summary>
        /// DefaultValue drives both Reset and ToXML, and ToXML omits properties still at their
        /// default.
        /// </summary>
        [DefaultValue(0.5f)]
        public Single mtrlAmbientFactor
        {
            get { return (_mtrlAmbientFactor); }
            // Equal values return early, so listeners such as the coordinate-system node are not
            // notified without a change.
            set
            {
                if (_mtrlAmbientFactor == value)
                    return;
                _mtrlAmbientFactor = value;
                NotifyPropertyChanged(nameof(mtrlAmbientFactor));
            }
        }
        private Single _mtrlAmbientFactor;

        [DefaultValue(1.0f)]
        public Single mtrlDiffuseFactor
        {
            get { return (_mtrlDiffuseFactor); }
            set
            {
                if (_mtrlDiffuseFactor == value)
                    return;
                _mtrlDiffuseFactor = value;
                NotifyPropertyChanged(nameof(mtrlDiffuseFactor));
            }
        }
        private Single _mtrlDiffuseFactor;

        [DefaultValue(0.5f)]
        public Single mtrlSpecularFactor
        {
            get { return (_mtrlSpecularFactor); }
            set
            {
                if (_mtrlSpecularFactor == value)
                    return;
                _mtrlSpecularFactor = value;
                NotifyPropertyChanged(nameof(mtrlSpecularFactor));
            }
        }
        private Single _mtrlSpecularFactor;

        /// <summary>
        /// The string goes through the Color type converter and yields a mid-gray RGB color.
        /// </summary>
        [DefaultValue(typeof(DrawingColor), "128, 128, 128")]
        public DrawingColor lightAmbientColor
        {
            get { return (_lightAmbientColor); }
            set
            {
                if (_lightAmbientColor == value)
                    return;
                _lightAmbientColor = value;
                NotifyPropertyChanged(nameof(lightAmbientColor));
            }
        }
        private DrawingColor _lightAmbientColor;

        [DefaultValue(typeof(DrawingColor), "230, 230, 230")]
        public DrawingColor lightDiffuseColor
        {
            get { return (_lightDiffuseColor); }
            set
            {
                if (_lightDiffuseColor == value)
                    return;
                _lightDiffuseColor = value;
                NotifyPropertyChanged(nameof(lightDiffuseColor));
            }
        }
        private DrawingColor _lightDiffuseColor;

        [DefaultValue(typeof(DrawingColor), "White")]
        public DrawingColor lightSpecularColor
        {
            get { return (_lightSpecularColor); }
            set
            {
                if (_lightSpecularColor == value)
                    return;
                _lightSpecularColor = value;
                NotifyPropertyChanged(nameof(lightSpecularColor));
            }
        }
        private DrawingColor _lightSpecularColor;

        [DefaultValue(-45.0f)]
        public Single lightHorizontalAngle
        {
            get { return (_lightHorizontalAngle); }
            set
            {
                if (_lightHorizontalAngle == value)
                    return;
                _lightHorizontalAngle = value;
                NotifyPropertyChanged(nameof(lightHorizontalAngle));
            }
        }
        private Single _lightHorizontalAngle;

        [DefaultValue(0.0f)]
        public Single lightVerticalAngle
        {
            get { return (_lightVerticalAngle); }
            set
            {
                if (_lightVerticalAngle == value)
                    return;
                _lightVerticalAngle = value;
                NotifyPropertyChanged(nameof(lightVerticalAngle));
            }
        }
        private Single _lightVerticalAngle;

        [DefaultValue(true)]
        public Boolean SmoothRenderFigures
        {
            get { return (_smoothRenderFigures); }
            set
            {
                if (_smoothRenderFigures == value)
                    return;
                _smoothRenderFigures = value;
                NotifyPropertyChanged(nameof(SmoothRenderFigures));
            }
        }
        /// <summary>
        /// This initializer matches the default; the constructor's Reset would set the same value
        /// anyway.
        /// </summary>
        private Boolean _smoothRenderFigures = true;

        [DefaultValue(true)]
        public Boolean UseRGBForUVWColors
        {
            get { return (_useRGBForUVWColors); }
            set
            {
                if (_useRGBForUVWColors == value)
                    return;
                _useRGBForUVWColors = value;
                NotifyPropertyChanged(nameof(UseRGBForUVWColors));
            }
        }
        private Boolean _useRGBForUVWColors = true;

        [DefaultValue(true)]
        public Boolean ShowCS
        {
            get { return (_showCS); }
            set
            {
                if (_showCS == value)
                    return;
                _showCS = value;
                NotifyPropertyChanged(nameof(ShowCS));
            }
        }
        private Boolean _showCS = true;

        [DefaultValue(false)]
        public Boolean ShowGrid
        {
            get { return (_showGrid); }
            set
            {
                if (_showGrid == value)
                    return;
                _showGrid = value;
                NotifyPropertyChanged(nameof(ShowGrid));
            }
        }
        private Boolean _showGrid;

        [DefaultValue(40.0f)]
        public Single SkipDistanceUVW
        {
            get { return (_skipDistanceUVW); }
            set
            {
                if (_skipDistanceUVW == value)
                    return;
                _skipDistanceUVW = value;
                NotifyPropertyChanged(nameof(SkipDistanceUVW));
            }
        }
        private Single _skipDistanceUVW;

        [DefaultValue(30.0f)]
        public Single sizeUVW
        {
            get { return (_sizeUVW); }
            set
            {
                if (_sizeUVW == value)
                    return;
                _sizeUVW = value;
                NotifyPropertyChanged(nameof(sizeUVW));
            }
        }
        private Single _sizeUVW;

        [DefaultValue(10.0f)]
        public Single sizeMaxD
        {
            get { return (_sizeMaxD); }
            set
            {
                if (_sizeMaxD == value)
                    return;
                _sizeMaxD = value;
                NotifyPropertyChanged(nameof(sizeMaxD));
            }
        }
        private Single _sizeMaxD;

        public Scope3DViewSettings()
        {
            // Reset runs here so that every property with a DefaultValue starts at that value,
            // including fields without initializers.
            Reset();
        }

        public void Reset()
        {
            foreach (PropertyDescriptor pd in _properties)
            {
                if (pd.IsReadOnly)
                    continue;
                // ResetValue applies the DefaultValue attribute; a property without one reports
                // CanResetValue false and keeps its current value.
                if (!pd.CanResetValue(this))
                    continue;

                pd.ResetValue(this);
            }
        }

        public void ValueAssign(Scope3DViewSettings other)
        {
            foreach (PropertyDescriptor pd in _properties)
            {
                if (pd.IsReadOnly)
                    continue;

                // Copies every writable property through its setter, so notifications fire only
                // where the values differ.
                pd.SetValue(this, pd.GetValue(other));
            }
        }

        public XElement ToXML()
        {
            XElement xeView3DSettings = new XElement(_keyView3DSettings);
            try
            {
                foreach (PropertyDescriptor pd in _properties)
                {
                    if (pd.IsReadOnly)
                        continue;

                    // Values equal to their DefaultValue are skipped, so the XML holds only
                    // changed settings.
                    if (!pd.ShouldSerializeValue(this))
                        continue;

                    object v = pd.GetValue(this);
                    if (v == null)
                        continue;

                    TypeConverter tc = TypeDescriptor.GetConverter(pd.PropertyType);
                    // Invariant conversion keeps the text independent of culture, so 0.5 is
                    // written as 0.5 and not 0,5.
                    String strValue = tc.ConvertToInvariantString(v);

                    xeView3DSettings.Add(new XElement(pd.Name, strValue));
                }
            }
            catch (Exception)
            {
            }
            // An exception ends the loop, but the elements already added are still returned.
            return (xeView3DSettings);
        }

        public void FromXML(XElement xeContent)
        {
            // Resetting first makes any setting absent from the XML fall back to its default.
            Reset();
            XElement xes = xeContent.Element(_keyView3DSettings);
            if (xes == null)
                return;
            foreach (XElement xeSetting in xes.Elements())
            {
                try
                {
                    // Element names must match property names exactly; unknown elements are
                    // skipped.
                    PropertyDescriptor pd = _properties.OfType<PropertyDescriptor>().FirstOrDefault(pd_ => pd_.Name == xeSetting.Name);
                    if (pd == null)
                        continue;

                    if (pd.IsReadOnly)
                        continue;

                    TypeConverter tc = TypeDescriptor.GetConverter(pd.PropertyType);

                    object v = tc.ConvertFromInvariantString(xeSetting.Value);
                    // A value that fails to convert or set is skipped for that element only,
                    // leaving the property at its default.
                    pd.SetValue(this, v);
                }
                catch (Exception)
                {
                }
            }
        }

        private static readonly Type _myType = typeof(Scope3DViewSettings);
        /// <summary>
        /// Computed once for the type and shared by every instance.
        /// </summary>
        private static readonly PropertyDescriptorCollection _properties = TypeDescriptor.GetProperties(_myType);
    }
}
