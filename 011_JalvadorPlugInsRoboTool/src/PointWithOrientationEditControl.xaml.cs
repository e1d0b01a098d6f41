/*
 * A WPF edit control for a named point with orientation. Its PointName is bound to the Name of the
 * data context, so the shown name follows the point. IsJointType switches the six component labels
 * between Cartesian names and joint names. IDataErrorInfo sends PointName validation to the
 * NameValidator event, but only while the data context is a RoboData.PointWithOrientation.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using Jalvador.SharedLibrary;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.RoboTool
{
	/// <summary>
	/// Interaction logic for PointWithOrientationEditControl.xaml
	/// </summary>
	public partial class PointWithOrientationEditControl : UserControl, IDataErrorInfo
	{
		private static readonly Type _myType = typeof(PointWithOrientationEditControl);

		/// <summary>
		/// This binds two-way by default, so XAML bindings to PointName write edits back without
		/// setting Mode.
		/// </summary>
		public static readonly DependencyProperty PointNameProperty = DependencyProperty.Register(
			nameof(PointName),
			typeof(string),
			_myType,
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public static readonly DependencyProperty CanEditCoordinatesProperty =
			DependencyProperty.Register(
				nameof(CanEditCoordinates),
				typeof(bool),
				_myType,
				new FrameworkPropertyMetadata(BoxedBool.True));

		public static readonly DependencyProperty IsJointTypeProperty =
			DependencyProperty.Register(
			  nameof(IsJointType),
			  typeof(bool),
			  _myType,
			  new FrameworkPropertyMetadata(BoxedBool.False, OnIsJointChanged));

		/// <summary>
		/// The static label arrays are shared by every instance, and each holds exactly six names,
		/// one per component.
		/// </summary>
		private static string[] _cartesianNames = new[] { "X", "Y", "Z", "U", "V", "W" };
		private static string[] _jointNames = new[] { "J1", "J2", "J3", "J4", "J5", "J6" };

		/// <summary>
		/// The key is private, so only the private ComponentNames setter can change the value. The
		/// default is the Cartesian names, which matches the IsJointType default of false.
		/// </summary>
		private static readonly DependencyPropertyKey ComponentNamesPropertyKey =
		  DependencyProperty.RegisterReadOnly(
		  nameof(ComponentNames),
		  typeof(IReadOnlyList<string>),
		  _myType,
		  new FrameworkPropertyMetadata(_cartesianNames));

		public static readonly DependencyProperty ComponentNamesProperty =
			ComponentNamesPropertyKey.DependencyProperty;

		public event Func<string> NameValidator;

		public PointWithOrientationEditControl()
		{
			// The binding path is relative to the inherited DataContext. It is set before
			// InitializeComponent, so PointName already follows the point's Name when the XAML
			// loads.
			SetBinding(PointNameProperty, new Binding(nameof(RoboData.PointWithOrientation.Name)) { Mode = BindingMode.TwoWay });
			InitializeComponent();
		}

		public string PointName
		{
			get => (string)GetValue(PointNameProperty);
			set => SetValue(PointNameProperty, value);
		}

		public bool CanEditCoordinates
		{
			get => (bool)GetValue(CanEditCoordinatesProperty);
			set => SetValue(CanEditCoordinatesProperty, value);
		}

		public bool IsJointType
		{
			get => (bool)GetValue(IsJointTypeProperty);
			set => SetValue(IsJointTypeProperty, value);
		}

		private static void OnIsJointChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			if (obj is PointWithOrientationEditControl pnt && args.Property == IsJointTypeProperty)
			{
				// If IsJointType is true, the labels are J1..J6. If it is false, they are X, Y, Z,
				// U, V, W.
				pnt.ComponentNames = pnt.IsJointType ? _jointNames : _cartesianNames;
			}
		}

		public IReadOnlyList<string> ComponentNames
		{
			get => (IReadOnlyList<string>)GetValue(ComponentNamesProperty);
			private set => SetValue(ComponentNamesPropertyKey, value);
		}

		/// <summary>
		/// Error uses the same check as PointName, so the control-level error always matches the
		/// name error.
		/// </summary>
		string IDataErrorInfo.Error => ((IDataErrorInfo)this)[nameof(PointName)];
		string IDataErrorInfo.this[string propName]
		{
			get
			{
				// An empty string means no error. With no handler, or with another data context
				// type, the name is never reported invalid. If several handlers are attached, only
				// the last handler's return value is used.
				if (propName == nameof(PointName) && this.GetDataContext<RoboData.PointWithOrientation>() != null && NameValidator != null)
				{
					return NameValidator();
				}
				return string.Empty;
			}
		}
	}
}
