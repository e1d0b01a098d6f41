/*
 * Code-behind of a resource dictionary whose handlers search upward from the sending element for
 * the nearest PageWithErrorSupport. They pass keyboard focus, mouse-down and validation-error
 * events on to that page, and drop the event when no such page is found. A shared instance is
 * created lazily, one per thread.
 */
using System.Windows.Controls;
using System;
using System.Windows;
using System.Windows.Input;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
	public partial class CalibrationResourceDictionary : ResourceDictionary
	{
		#region public static prop.

		/// <summary>
		/// Because the backing field is thread-static, each thread builds and keeps its own
		/// dictionary on its first access.
		/// </summary>
		public static CalibrationResourceDictionary Instance
		{
			get
			{
				if (CalibrationResourceDictionary._instance == null)
				{
					CalibrationResourceDictionary._instance = new CalibrationResourceDictionary();
				}
				return CalibrationResourceDictionary._instance;
			}
		}

		#endregion

		#region Ctor

		public CalibrationResourceDictionary()
		{
			InitializeComponent();
		}
		#endregion
		#region Error handling of data binding - Implemented like a commands

		protected void ElementGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// A sender that is not a DependencyObject reaches the parent search as null.
			PageWithErrorSupport pageWithErrorSupport = (sender as DependencyObject).TryFindParent<PageWithErrorSupport>();
			if (pageWithErrorSupport != null)
			{
				pageWithErrorSupport.ElementGotKeyboardFocus(sender, e);
			}
		}

		protected void ElementLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			PageWithErrorSupport pageWithErrorSupport = (sender as DependencyObject).TryFindParent<PageWithErrorSupport>();
			if (pageWithErrorSupport != null)
			{
				pageWithErrorSupport.ElementLostKeyboardFocus(sender, e);
			}
		}

		protected void ElementPreviewMouseDown(object sender, MouseEventArgs e)
		{
			PageWithErrorSupport pageWithErrorSupport = (sender as DependencyObject).TryFindParent<PageWithErrorSupport>();
			if (pageWithErrorSupport != null)
			{
				pageWithErrorSupport.ElementPreviewMouseDown(sender, e);
			}
		}

		public void OnValidationError(object sender, ValidationErrorEventArgs e)
		{
			PageWithErrorSupport pageWithErrorSupport = (sender as DependencyObject).TryFindParent<PageWithErrorSupport>();
			if (pageWithErrorSupport != null)
			{
				pageWithErrorSupport.OnValidationError(sender, e);
			}
		}
		#endregion
		#region member

		/// <summary>
		/// Thread-static fields start as null on every thread, which is why the instance is created
		/// in the getter rather than by an initializer.
		/// </summary>
		[ThreadStatic]
		private static CalibrationResourceDictionary _instance;
		private static readonly Type _myType = typeof(CalibrationResourceDictionary);

		#endregion

	}
}
