/*
 * Lazily creates one resource dictionary per thread and fills it with its XAML-defined resources
 * through InitializeComponent when it is constructed.
 */
using System;

using System.Windows.Markup;
using System.Windows;
using System.Windows.Controls;

using Jalvador.Themes;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for DeviceParametersTestResourceDictionary.xaml
	/// </summary>
	public partial class DeviceParametersTestResourceDictionary : ResourceDictionary
	{
		/// <summary>
		/// ThreadStatic gives each thread its own copy of this field, so a thread's first read of
		/// Instance builds a dictionary that the thread then reuses.
		/// </summary>
		[ThreadStatic]
		private static DeviceParametersTestResourceDictionary _instance;

		public static DeviceParametersTestResourceDictionary Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new DeviceParametersTestResourceDictionary();
				}
				return _instance;
			}
		}

		public DeviceParametersTestResourceDictionary()
		{
			this.InitializeComponent();
		}

	}
}
