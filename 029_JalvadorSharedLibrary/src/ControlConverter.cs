/*
 * Provides two binding helpers. DataResource is a Freezable that holds one arbitrary BindingTarget
 * value. LinearConverter maps a number to value*Scale+Offset and maps it back with the inverse.
 */
using System;
using System.Windows;
using System.Windows.Data;
namespace Jalvador.SharedLibrary
{
	public class DataResource : Freezable
	{
		public static readonly DependencyProperty BindingTargetProperty = DependencyProperty.Register("BindingTarget", typeof(Object), typeof(DataResource), new UIPropertyMetadata(null));
		public DataResource()
		{
		}

		public Object BindingTarget
		{
			get { return GetValue(BindingTargetProperty); }
			set { SetValue(BindingTargetProperty, value); }
		}

		#region Freezable

		protected override Freezable CreateInstanceCore()
		{
			// Uses GetType rather than a fixed type, so a subclass is copied as an instance of its
			// own subclass.
			return (Freezable)Activator.CreateInstance(GetType());
		}

		protected sealed override void CloneCore(Freezable sourceFreezable)
		{
			base.CloneCore(sourceFreezable);
		}
		#endregion
	}
	public class LinearConverter : IValueConverter
	{
		/// <summary>
		/// Shared preset instances. Each one changes only Scale or only Offset, so the other keeps
		/// its constructor default of 1.0 or 0.0.
		/// </summary>
		public static LinearConverter HalfValue = new LinearConverter { Scale = 0.5 };
		public static LinearConverter QuarterValue = new LinearConverter { Scale = 0.25 };
		public static LinearConverter p90 = new LinearConverter { Scale = 0.9 };
		public static LinearConverter p80 = new LinearConverter { Scale = 0.8 };
		public static LinearConverter Plus1 = new LinearConverter { Offset = 1.0 };

		public LinearConverter()
		{
			Scale = 1.0;
			Offset = 0.0;
		}

		public Double Offset { get; set; }
		public Double Scale { get; set; }

		#region IValueConverter Members

		/// <summary>
		/// Example: HalfValue given the Int32 7 computes 3.5, and the cast truncates it to 3. A
		/// Double 7.0 gives 3.5. Any other input type returns UnsetValue.
		/// </summary>
		Object IValueConverter.Convert(Object value, Type targetType, Object parameter, global::System.Globalization.CultureInfo culture)
		{
			if (value is Double)
				return Scale * (Double)value + Offset;
			else if (value is Int32)
				return (Int32)(Scale * (Int32)value + Offset);
			else
				return DependencyProperty.UnsetValue;
		}

		/// <summary>
		/// Inverse of Convert. Example: Plus1 given the Int32 5 returns 4. Non-numeric input
		/// returns Binding.DoNothing, so the binding source is left unchanged.
		/// </summary>
		Object IValueConverter.ConvertBack(Object value, Type targetType, Object parameter, global::System.Globalization.CultureInfo culture)
		{
			if (value is Double)
				return ((Double)value - Offset) / Scale;
			else if (value is Int32)
				return (Int32)(((Int32)value - Offset) / Scale);
			else
				return Binding.DoNothing;
		}

		#endregion IValueConverter Members
	}
}
