/*
 * Keeps one lazily built resource dictionary per thread; the constructor fills it from the
 * matching XAML via InitializeComponent.
 */
using System;

using System.Windows.Markup;
using System.Windows;
using System.Windows.Controls;

using Jalvador.Themes;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for TableViewerResourceDictionary.xaml
	/// </summary>
	public partial class TableViewerResourceDictionary : ResourceDictionary
	{
		/// <summary>
		/// Being ThreadStatic, this field starts null on every thread, so Instance constructs a
		/// separate dictionary for each thread.
		/// </summary>
		[ThreadStatic]
		private static TableViewerResourceDictionary _instance;

		public static TableViewerResourceDictionary Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new TableViewerResourceDictionary();
				}
				return _instance;
			}
		}

		public TableViewerResourceDictionary()
		{
			this.InitializeComponent();
		}

	}
}
