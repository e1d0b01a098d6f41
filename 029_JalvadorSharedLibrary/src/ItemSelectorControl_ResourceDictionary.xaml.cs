using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// A resource dictionary providing resources for the control <see cref="ItemSelectorControl"/>.
	/// </summary>
	public partial class ItemSelectorControl_ResourceDictionary : ResourceDictionary
	{
		/// <summary>
		/// One instance per thread, because WPF resources such as styles belong to the thread that
		/// created them. "Only instance" holds per thread.
		/// </summary>
		[ThreadStatic]
		private static ItemSelectorControl_ResourceDictionary _instance;

		/// <summary>
		/// Initializes a new instance of the <see cref="ItemSelectorControl_ResourceDictionary"/> class.
		/// </summary>
		public ItemSelectorControl_ResourceDictionary()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Gets the only instance of the <see cref="ItemSelectorControl_ResourceDictionary"/> class.
		/// </summary>
		public static ItemSelectorControl_ResourceDictionary Instance
		{
			get
			{
				// Created lazily on first access on each thread. No lock is needed because the
				// field is per-thread.
				if (_instance == null)
					_instance = new ItemSelectorControl_ResourceDictionary();

				return _instance;
			}
		}
	}
}
