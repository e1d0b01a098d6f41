/*
 * Edits a collision object, mirroring the data context's Name into PointName through a two-way
 * binding. It reports name errors through IDataErrorInfo, where the actual check is delegated to
 * whatever handler is attached to NameValidator.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using static Jalvador.PlugIns.RoboTool.RoboData;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
	public partial class CollisionObjectEditControl : UserControl, IDataErrorInfo
	{
		#region member
		private static readonly Type _myType = typeof(CollisionObjectEditControl);

		#endregion
		#region DPs

		public static readonly DependencyProperty PointNameProperty = DependencyProperty.Register("PointName", typeof(string), _myType, new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		public static readonly DependencyProperty CanEditCoordinatesProperty = DependencyProperty.Register("CanEditCoordinates", typeof(bool), _myType, new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

		#endregion

		#region Public Properties
		public string PointName
		{
			get { return (string)GetValue(PointNameProperty); }
			set { SetValue(PointNameProperty, value); }
		}

		public bool CanEditCoordinates
		{
			get { return (bool)GetValue(CanEditCoordinatesProperty); }
			set { SetValue(CanEditCoordinatesProperty, value); }
		}
		#endregion
		#region Ctor

		public CollisionObjectEditControl()
		{
			// The path is resolved against whatever the inherited data context is.
			SetBinding(PointNameProperty, new Binding("Name") { Mode = System.Windows.Data.BindingMode.TwoWay });
			InitializeComponent();
		}
		#endregion
		#region Error handling

		string IDataErrorInfo.Error
		{
			get
			{
				// The overall error text is simply the PointName error.
				return ((IDataErrorInfo)this)[PointNameProperty.Name];
			}
		}

		string IDataErrorInfo.this[string propName]
		{
			get
			{
				// Only PointName is validated, and only when the data context is a collision
				// object and a validator is attached; every other case reports no error as an
				// empty string.
				if (
					propName == PointNameProperty.Name &&
					this.GetDataContext<CollisionObject>() != null &&
					NameValidator != null
					)
				{
					return NameValidator();
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// With several handlers attached, invoking the event returns only the last handler's
		/// string.
		/// </summary>
		public event Func<string> NameValidator;

		#endregion
	}
}
