/*
 * Adds two bindable parameter properties to a collection view source. Changing either one
 * refreshes the view, so filtering, sorting and grouping are run again against the current
 * parameter values.
 */
using System.Windows;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
	public class CollectionViewSourceWithParam : CollectionViewSource {
		public static readonly DependencyProperty Param0Property = DependencyProperty.Register("Param0", typeof(object), typeof(CollectionViewSourceWithParam), new PropertyMetadata(OnParam0_Changed));
		public object Param0
		{
			get { return GetValue(Param0Property); }
			set { SetValue(Param0Property, value); }
		}
		static void OnParam0_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var src = (CollectionViewSourceWithParam)d;
			// View is null while no source collection is set; the change then only stores the
			// value.
			if (src.View != null)
			{
				src.View.Refresh();
			}
		}

		public static readonly DependencyProperty Param1Property = DependencyProperty.Register("Param1", typeof(object), typeof(CollectionViewSourceWithParam), new PropertyMetadata(OnParam1_Changed));
		public object Param1
		{
			get { return GetValue(Param1Property); }
			set { SetValue(Param1Property, value); }
		}
		static void OnParam1_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var src = (CollectionViewSourceWithParam)d;
			if (src.View != null)
			{
				src.View.Refresh();
			}
		}
	}
}
