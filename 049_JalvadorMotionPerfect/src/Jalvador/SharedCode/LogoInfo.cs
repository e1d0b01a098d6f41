/*
 * Holds XML-serializable settings for the main window's look: where and how faintly a logo is
 * drawn, and a background brush. The background is kept as a plain mirror of WPF brush types,
 * because those cannot be written directly. CreateFromWPFBrush captures a WPF brush into the
 * mirror, and CreateWPFBrush builds a new WPF brush from it. The Init methods copy the stored
 * settings onto an existing WPF brush, each layer calling its base first: InitBrush sets opacity,
 * InitGradientBrush sets modes and stops, and the concrete class sets geometry.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Jalvador.SharedCode
{
	[Serializable]
	public struct LogoInfo
	{
		private const double defaultPaddingX = 10.0;
		private const double defaultPaddingY = 10.0;

		private const AlignmentX defaultAlignmentX = AlignmentX.Center;
		private const AlignmentY defaultAlignmentY = AlignmentY.Center;

		private const double defaultOpacity = 0.2;
	
		/// <summary>
		/// A zero-initialized struct has no padding, Left/Top alignment and opacity 0, which hides
		/// the logo, so call SetDefaults before use.
		/// </summary>
		public double      paddingX;
		public double      paddingY;
		public AlignmentX  alignmentX;
		public AlignmentY  alignmentY;
		public double      opacity;
	
		public void SetDefaults()
		{
			paddingX   = defaultPaddingX;
			paddingY   = defaultPaddingY;
			alignmentX = defaultAlignmentX;
			alignmentY = defaultAlignmentY;
			opacity    = defaultOpacity;
		}
		
		/// <summary>
		/// The viewbox grows the image by the padding on every side, so the alignment places the
		/// image away from the edges. For example, a 100x50 image with padding 10 gets the viewbox
		/// (-10, -10, 120, 70). Stretch None keeps its natural size. Freeze makes the brush
		/// read-only, so it can be shared across threads.
		/// </summary>
		public ImageBrush CreateImageBrush(ImageSource image)
		{
			ImageBrush brush = new ImageBrush()             ;
			brush.TileMode = TileMode.None                  ;
			brush.Stretch  = Stretch.None                   ;
			brush.AlignmentX = alignmentX                   ;
			brush.AlignmentY = alignmentY                   ;
			brush.ViewboxUnits = BrushMappingMode.Absolute  ;
			brush.Viewbox = new System.Windows.Rect(-paddingX, -paddingY, image.Width+2.0*paddingX, image.Height+2.0*paddingY);
			brush.Opacity   = opacity                       ;
			brush.ImageSource = image;
			brush.Freeze();
			return brush;
		}
	}
	
	[Serializable]
	[System.Xml.Serialization.XmlInclude(typeof(MPSolidColorBrush))]
	[System.Xml.Serialization.XmlInclude(typeof(MPLinearGradientBrush))]
	[System.Xml.Serialization.XmlInclude(typeof(MPRadialGradientBrush))]
	public struct MainWindowInfo
	{
		public LogoInfo logoInfo;
		public MPBrush  background { get; set; }
		
		/// <summary>
		/// Sets the background to a diagonal two-stop linear gradient through SetMPDefaults. The
		/// plain parameterless constructor alone would leave the gradient without stops.
		/// </summary>
		public void SetDefaults()
		{
			logoInfo.SetDefaults();
			
			MPLinearGradientBrush brush = new MPLinearGradientBrush();
			brush.SetMPDefaults();
			background = brush;
		}
	}

	[Serializable]
	public abstract class MPBrush
	{
		/// <summary>
		/// Sets opacity to 1.0, the same value named in DefaultValue. XmlSerializer omits a value
		/// equal to the default when writing, so a read object must start at 1.0 to get it back.
		/// </summary>
		protected MPBrush()                                  { opacity = 1.0;                                                }
		protected MPBrush(System.Windows.Media.Brush brush)  { if (brush == null) throw new ArgumentNullException("brush"); opacity = brush.Opacity; }

		[System.ComponentModel.DefaultValue(1.0)]
		public double opacity { get; set; }

		/// <summary>
		/// Every Init method of a subclass calls this first, so opacity is copied before any
		/// type-specific setting.
		/// </summary>
		protected void InitBrush(System.Windows.Media.Brush brush) { if (brush == null) throw new ArgumentNullException("brush"); brush.Opacity = opacity; }

		public abstract System.Windows.Media.Brush CreateWPFBrush();
		
		/// <summary>
		/// Checks solid, linear and radial in that order. A null brush or any other brush type,
		/// such as an ImageBrush, yields null instead of throwing.
		/// </summary>
		public static MPBrush CreateFromWPFBrush(System.Windows.Media.Brush brush)
		{
			if (brush == null) return null;
			
			System.Windows.Media.SolidColorBrush solid = brush as System.Windows.Media.SolidColorBrush;
			if (solid != null) return new MPSolidColorBrush(solid);
			
			System.Windows.Media.LinearGradientBrush linear = brush as System.Windows.Media.LinearGradientBrush;
			if (linear != null) return new MPLinearGradientBrush(linear);
			
			System.Windows.Media.RadialGradientBrush radial = brush as System.Windows.Media.RadialGradientBrush;
			if (radial != null) return new MPRadialGradientBrush(radial);
			
			return null;
		}
	}
	
	[Serializable]
	[System.Xml.Serialization.XmlType("SolidColorBrush")]
	public class MPSolidColorBrush : MPBrush
	{
		public MPColor color { get; set; }

		public MPSolidColorBrush() {}
		/// <summary>
		/// color is copied into a local, updated and assigned back, so the change reaches the
		/// property's stored value and not a temporary returned by the getter.
		/// </summary>
		public MPSolidColorBrush(System.Windows.Media.SolidColorBrush brush) : base(brush) { MPColor c = color; c.SetFromWPFColor(brush.Color); color = c; }

		public override System.Windows.Media.Brush CreateWPFBrush() { return new System.Windows.Media.SolidColorBrush(color.ToWPFColor()); }

		/// <summary>
		/// Updates a brush that already exists, setting opacity and colour, instead of creating a
		/// new one as CreateWPFBrush does.
		/// </summary>
		public void InitSolidColorBrush(System.Windows.Media.SolidColorBrush brush) { InitBrush(brush); brush.Color = color.ToWPFColor(); }
	}

	[Serializable]
	public abstract class MPGradientBrush : MPBrush
	{
		/// <summary>
		/// With IsNullable false, a null array is left out of the XML rather than written as a nil
		/// element.
		/// </summary>
		[System.Xml.Serialization.XmlArray(IsNullable=false)]
		[System.Xml.Serialization.XmlArrayItem("gradientStop", IsNullable=false)]
		public MPGradientStop[] gradientStops;

		[System.ComponentModel.DefaultValue(ColorInterpolationMode.ScRgbLinearInterpolation)]
		public ColorInterpolationMode   colorInterpolationMode { get; set; }

		[System.ComponentModel.DefaultValue(BrushMappingMode.RelativeToBoundingBox)]
		public BrushMappingMode         mappingMode { get; set; }

		[System.ComponentModel.DefaultValue(GradientSpreadMethod.Pad)]
		public GradientSpreadMethod  spreadMethod { get; set; }

		/// <summary>
		/// Each value set here equals its DefaultValue, so the properties it lists round-trip
		/// through XmlSerializer even when omitted from the file.
		/// </summary>
		protected MPGradientBrush()
		{
			colorInterpolationMode = ColorInterpolationMode.ScRgbLinearInterpolation;
			mappingMode            = BrushMappingMode.RelativeToBoundingBox         ;
			spreadMethod           = GradientSpreadMethod.Pad                       ;
		}
		
		protected MPGradientBrush(System.Windows.Media.GradientBrush brush) : base(brush)
		{
			colorInterpolationMode = brush.ColorInterpolationMode;
			mappingMode            = brush.MappingMode;
			spreadMethod           = brush.SpreadMethod;
			
			// A brush with no stops leaves gradientStops null, so the array is not serialized at
			// all.
			int stopsCount = brush.GradientStops.Count;
			if (stopsCount > 0)
			{
				gradientStops = new MPGradientStop[stopsCount];
				for (int i = 0; i < stopsCount; i++)
				{
					System.Windows.Media.GradientStop gradientStop = brush.GradientStops[i];
					// Indexing the array reaches the element in place, so the colour and offset
					// are written into the stored stop without a copy.
					gradientStops[i].color.SetFromWPFColor(gradientStop.Color);
					gradientStops[i].offset = gradientStop.Offset;
				}
			}
		}

		protected void InitGradientBrush(System.Windows.Media.GradientBrush brush)
		{
			InitBrush(brush);
			brush.ColorInterpolationMode = colorInterpolationMode;
			brush.MappingMode            = mappingMode;
			brush.SpreadMethod           = spreadMethod;
			
			// Clearing first makes the stored stops replace any the target brush already had,
			// rather than being added after them.
			brush.GradientStops.Clear();
			if (gradientStops != null && gradientStops.Length > 0)
			{
				foreach (MPGradientStop mpStop in gradientStops)
					brush.GradientStops.Add(new System.Windows.Media.GradientStop(mpStop.color.ToWPFColor(), mpStop.offset));
			}
		}
	}

	[Serializable]
	[System.Xml.Serialization.XmlType("LinearGradientBrush")]
	public class MPLinearGradientBrush : MPGradientBrush
	{
		/// <summary>
		/// The string "0 0" is parsed by the Point type converter to compare against the current
		/// value during serialization.
		/// </summary>
		[System.ComponentModel.DefaultValue(typeof(System.Windows.Point), "0 0")]
		public System.Windows.Point pointStart { get; set; }
		[System.ComponentModel.DefaultValue(typeof(System.Windows.Point), "1 1")]
		public System.Windows.Point pointEnd { get; set; }

		private static System.Windows.Media.Color defaultStop1Color;
		private static System.Windows.Media.Color defaultStop2Color;

		/// <summary>
		/// The two default stop colours are parsed once, when the class is first used, and shared
		/// by every SetMPDefaults call.
		/// </summary>
		static MPLinearGradientBrush()
		{
			defaultStop1Color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#CAE3FD");
			defaultStop2Color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#779097");
		}
		
		/// <summary>
		/// Sets only the start and end points. gradientStops stays null until SetMPDefaults or a
		/// capturing constructor fills it.
		/// </summary>
		public MPLinearGradientBrush() { SetDefaults(); }
		public MPLinearGradientBrush(System.Windows.Media.LinearGradientBrush linear) : base(linear)
		{
			pointStart = linear.StartPoint;
			pointEnd   = linear.EndPoint;
		}

		public void SetDefaults()
		{
			pointStart = new System.Windows.Point(0.0, 0.0);
			pointEnd = new System.Windows.Point(1.0, 1.0);
		}
		
		/// <summary>
		/// Produces stops at offsets 0.0 and 1.0, so the gradient runs from the first colour at
		/// pointStart to the second at pointEnd.
		/// </summary>
		public void SetMPDefaults()
		{
			SetDefaults();
			gradientStops = new MPGradientStop[2];
			gradientStops[0].color.SetFromWPFColor(defaultStop1Color);
			gradientStops[0].offset = 0.0;
			gradientStops[1].color.SetFromWPFColor(defaultStop2Color);
			gradientStops[1].offset = 1.0;
		}
		
		/// <summary>
		/// Returns a new, unfrozen brush on each call, filled through the same path the Init method
		/// uses for an existing brush.
		/// </summary>
		public override System.Windows.Media.Brush CreateWPFBrush()
		{
			System.Windows.Media.LinearGradientBrush brush = new System.Windows.Media.LinearGradientBrush();
			InitLinearGradientBrush(brush);
			return brush;
		}
		
		public void InitLinearGradientBrush(System.Windows.Media.LinearGradientBrush brush)
		{
			InitGradientBrush(brush);
			brush.StartPoint = pointStart;
			brush.EndPoint = pointEnd;
		}
	}
	
	[Serializable]
	[System.Xml.Serialization.XmlType("RadialGradientBrush")]
	public class MPRadialGradientBrush : MPGradientBrush
	{
		[System.ComponentModel.DefaultValue(typeof(System.Windows.Point), "0.5 0.5")]
		public System.Windows.Point center { get; set; }
		[System.ComponentModel.DefaultValue(typeof(System.Windows.Point), "0.5 0.5")]
		public System.Windows.Point gradientOrigin { get; set; }
		
		[System.ComponentModel.DefaultValue(0.5)]
		public double radiusX { get; set; }

		[System.ComponentModel.DefaultValue(0.5)]
		public double radiusY { get; set; }

		public MPRadialGradientBrush() { SetDefaults(); }
		public MPRadialGradientBrush(System.Windows.Media.RadialGradientBrush radial) : base(radial)
		{
			center         = radial.Center;
			gradientOrigin = radial.GradientOrigin;
			radiusX        = radial.RadiusX;
			radiusY        = radial.RadiusY;
		}

		/// <summary>
		/// Centre, origin and radii of 0.5 are relative to the bounding box under the default
		/// mapping mode, giving a circle centred in the area and touching its edges.
		/// </summary>
		public void SetDefaults()
		{
			center = new System.Windows.Point(0.5, 0.5);
			gradientOrigin = new System.Windows.Point(0.5, 0.5);
			radiusX = radiusY = 0.5;
		}
		
		public override System.Windows.Media.Brush CreateWPFBrush()
		{
			System.Windows.Media.RadialGradientBrush brush = new System.Windows.Media.RadialGradientBrush();
			InitRadialGradientBrush(brush);
			return brush;
		}
		
		public void InitRadialGradientBrush(System.Windows.Media.RadialGradientBrush brush)
		{
			InitGradientBrush(brush);
			brush.Center         = center;
			brush.GradientOrigin = gradientOrigin;
			brush.RadiusX        = radiusX;
			brush.RadiusY        = radiusY;
		}
	}
}
