/*
 * Loads a XAML resource dictionary, keeps one lazily created instance per thread, and exposes the
 * multi-select tree view item style stored in it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// A resource dictionary providing resources for the multiselect tree view.
	/// </summary>
	public partial class MultiSelectTreeViewItemResourceDictionary : ResourceDictionary
	{
		/// <summary>
		/// ThreadStatic gives each thread its own cached instance, so WPF objects created on one
		/// thread are not handed to another.
		/// </summary>
		[ThreadStatic]
		private static MultiSelectTreeViewItemResourceDictionary _instance;

		public static MultiSelectTreeViewItemResourceDictionary Instance
		{
			get
			{
				if (_instance == null)
					_instance = new MultiSelectTreeViewItemResourceDictionary();

				return _instance;
			}
		}

		public MultiSelectTreeViewItemResourceDictionary()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Yields null if the key is missing or its resource is not a Style.
		/// </summary>
		public Style MultiSelectTreeViewItemStyle => this["res_MultiSelectTreeViewItemStyle"] as Style;
	}
}
