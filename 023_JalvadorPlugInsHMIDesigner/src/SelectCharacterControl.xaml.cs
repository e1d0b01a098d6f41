/*
 * Shows the code points in GlyphCodes as a selectable list (__view) rendered in TargetFontFamily.
 * Selection changes write the chosen characters into SelectedGlyphs as one string. ItemDoubleClick
 * is raised on a mouse-up that follows an item double-click within 200 ms. Nested converters turn
 * a code point into its display string and into tool tip text.
 */
using System.Collections;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Jalvador.PlugIns.HMIDesigner
{
	/// <summary>
	/// Interaction logic for SelectCharacterControl.xaml
	/// </summary>
	public partial class SelectCharacterControl
	{
		private static System.Type MyType = typeof (SelectCharacterControl);

		public static readonly DependencyProperty GlyphCodesProperty =
			DependencyProperty.Register ("GlyphCodes", typeof (int[]), MyType, new PropertyMetadata (null));

		public static readonly DependencyProperty TargetFontFamilyProperty =
			DependencyProperty.Register ("TargetFontFamily", typeof (System.Windows.Media.FontFamily), MyType, new PropertyMetadata (null));

		public static readonly DependencyProperty SelectedGlyphsProperty =
			DependencyProperty.Register ("SelectedGlyphs", typeof (string), MyType, new PropertyMetadata (null));

		/// <summary>
		/// Changing GlyphSize forces a new measure and arrange pass so the item layout follows the
		/// size.
		/// </summary>
		public static readonly DependencyProperty GlyphSizeProperty =
			DependencyProperty.Register ("GlyphSize", typeof (double), MyType, new FrameworkPropertyMetadata (44.0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

		public int[] GlyphCodes
		{
			get { return (int[])GetValue (GlyphCodesProperty); }
			set { SetValue (GlyphCodesProperty, value); }
		}

		public System.Windows.Media.FontFamily TargetFontFamily
		{
			get { return (System.Windows.Media.FontFamily)GetValue (TargetFontFamilyProperty); }
			set { SetValue (TargetFontFamilyProperty, value); }
		}

		public string SelectedGlyphs
		{
			get { return (string)GetValue (SelectedGlyphsProperty); }
			set { SetValue (SelectedGlyphsProperty, value); }
		}

		public double GlyphSize
		{
			get { return (double)GetValue (GlyphSizeProperty); }
			set { SetValue (GlyphSizeProperty, value); }
		}

		public SelectCharacterControl ()
		{
			InitializeComponent ();
		}

		private int _lastMouseDblClick;
		private void OnItem_MouseDoubleClick (object sender, MouseButtonEventArgs e)
		{
			_lastMouseDblClick = System.Environment.TickCount;
		}
		private void OnItem_MouseUp (object sender, MouseButtonEventArgs e)
		{
			// The subtraction is done unchecked and read as unsigned, so it stays correct when
			// TickCount wraps past int.MaxValue. For example, a double-click at 100 and a release
			// at 250 give 150 and raise the event, and a release after 300 ms does not.
			if (unchecked ((uint)(System.Environment.TickCount - _lastMouseDblClick)) < 200)
			{
				if (ItemDoubleClick != null)
				{
					ItemDoubleClick (this, e);
				}
			}
		}

		public event System.EventHandler ItemDoubleClick;

		// This class converts a unicode code point (int)
		// into the string that displays it.
		public class UnicodeToStringConverter : IValueConverter
		{
			public static readonly
				UnicodeToStringConverter
					Instance = new UnicodeToStringConverter ();

			public object Convert (object value, System.Type targetType, object parameter, CultureInfo culture)
			{
				// A code point above 0xFFFF gives a two-char surrogate pair; invalid code points
				// make ConvertFromUtf32 throw.
				return char.ConvertFromUtf32 ((int)value);
			}

			public object ConvertBack (object value, System.Type targetType, object parameter, CultureInfo culture)
			{
				return DependencyProperty.UnsetValue;
			}
		}

		// Converter to format the character code in tool tips
		internal class ToolTipConverter : IValueConverter
		{
			public static readonly
				ToolTipConverter
					Instance = new ToolTipConverter ();

			public object Convert (object value, System.Type targetType, object parameter, CultureInfo culture)
			{
				if (value is int)
				{
					int c = (int)value;
					// Shows the code in decimal and hexadecimal; 65 gives "Unicode: 65 (41)".
					// Values that are not int give UnsetValue.
					return string.Format ("Unicode: {0} ({0:X})", c);
				}
				else
				{
					return DependencyProperty.UnsetValue;
				}
			}

			public object ConvertBack (object value, System.Type targetType, object parameter, CultureInfo culture)
			{
				return DependencyProperty.UnsetValue;
			}
		}

		private void OnView_SelectionChanged (object sender, SelectionChangedEventArgs e)
		{
			string result = null;
			// In single mode an empty selection gives null. In multiple mode an empty selection
			// reaches the builder branch and gives an empty string.
			if (__view.SelectionMode == SelectionMode.Single)
			{
				if (__view.SelectedItem != null)
				{
					result = char.ConvertFromUtf32((int)__view.SelectedItem);
				}
			}
			else
			{
				IList selected = __view.SelectedItems;
				if (selected != null)
				{
					if (selected.Count == 1)
					{
						result = char.ConvertFromUtf32((int)__view.SelectedItems [0]);
					}
					else
					{
						// Capacity counts one char per item, but characters above 0xFFFF take two;
						// the builder grows as needed.
						StringBuilder build = new StringBuilder (selected.Count);
						foreach(int c in selected)
							build.Append (char.ConvertFromUtf32(c));
						result = build.ToString ();
					}
				}
			}
			SelectedGlyphs = result;
		}
	}
}
