/*
 * Gives each thread that reads Instance its own lazily built copy of the resource dictionary
 * loaded from this class's XAML markup.
 */
using System;

using System.Windows;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for AnalogueIOResourceDictionary.xaml
	/// </summary>
	public partial class AnalogueIOResourceDictionary : ResourceDictionary
	{
		/// <summary>
		/// ThreadStatic starts this field as null on every thread, so each calling thread creates
		/// and keeps a separate dictionary.
		/// </summary>
		[ThreadStatic]
		private static AnalogueIOResourceDictionary _instance;

		public AnalogueIOResourceDictionary()
		{
			InitializeComponent();
		}

		public static AnalogueIOResourceDictionary Instance
		{
			get
			{
				if (_instance == null)
					_instance = new AnalogueIOResourceDictionary();
				return _instance;
			}
		}
	}
}
