/*
 * Modal editor for one entry of a collision object array. It builds a new CollisionObject from the
 * selected entry, uses it as both DataContext and Result, and lets the caller read it after the
 * dialog closes. Pressing OK or Return validates the edited name against the names of all other
 * entries. On failure it shows an error tooltip under the OK button; otherwise it marks the result
 * valid and sets DialogResult to true. An optional field name picks which input gets keyboard
 * focus when the window opens.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Jalvador.Themes;
using Jalvador.SharedLibrary;
using System.Windows.Controls;
using static Jalvador.PlugIns.RoboTool.RoboData;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Linq;

namespace Jalvador.PlugIns.RoboTool
{
	internal partial class CollisionObjectPropertyWindow : TWindow, IHelp
	{
		#region Prop.

		public string HelpKeyword
		{
			get
			{
				return "MotionPerfect/Robot_Tool";
			}
		}

		public bool EditAttached
		{
			get
			{
				return (bool)GetValue(EditAttachedProperty);
			}
			set
			{
				SetValue(EditAttachedProperty, value);
			}
		}
		public string TitleWithIndex
		{
			get
			{
				return (string)GetValue(TitleWithIndexProperty);
			}
			set
			{
				SetValue(TitleWithIndexProperty, value);
			}
		}
		public object BtnOKContent
		{
			get
			{
				return GetValue(BtnOKContentProperty);
			}
			set
			{
				SetValue(BtnOKContentProperty, value);
			}
		}
		public CollisionObject Result
		{
			get
			{
				return _result;
			}
		}
		public CollisionObjectPropertyWindow(RoboDataService data, CollisionObject[] collObjs, int index, string focusField)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			_data = data;
			if (collObjs == null)
			{
				throw new ArgumentNullException("collObjs");
			}
			_collObjs = collObjs;
			// index must address an existing element of collObjs.
			if (index < 0 || index >= collObjs.Length)
			{
				throw new ArgumentNullException("index");
			}
			this.DataContext = (_result = new CollisionObject(collObjs[index]));
			InitializeComponent();

			// The default focus target is the name box inside the point control.
			IInputElement focused = __pointControl.__propName;
			if (focusField != null)
			{
				// For example, focusField "X" looks for an element named "__propX", first in the
				// window and then in the point control; it replaces the default only when it is
				// focusable and enabled.
				string s = "__prop" + focusField;
				var e = (FindName(s) ?? __pointControl.FindName(s)) as IInputElement;
				if (e != null && e.Focusable && e.IsEnabled)
				{
					focused = e;
				}
			}

			Loaded += (s, e) =>
			{
				// Focusing is queued on the dispatcher from Loaded so it runs after loading
				// finishes; text boxes also get their whole text selected.
				Dispatcher.BeginInvoke(new Action(() => {
					Keyboard.Focus(focused);
					if (focused is TextBoxBase)
					{
						((TextBoxBase)focused).SelectAll();
					}
				}));
			};
		}

		#endregion
		#region Overrides

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			// Return confirms the dialog from any focused control and is marked handled even when
			// validation fails and the window stays open.
			if (e.Key == Key.Return)
			{
				OnOK();
				e.Handled = true;
			}
			base.OnPreviewKeyDown(e);
		}
		#endregion
		#region Events handling

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			OnOK();
		}

		private bool OnOK()
		{
			string err = ValidateName();
			if (!string.IsNullOrEmpty(err))
			{
				ShowErrorTooltipFor(__btnOK, err, 0);
				return false;
			}
			Result.IsValid = true;
			DialogResult = true;
			return true;
		}

		#endregion
		#region Methods

		private string ValidateName()
		{
			CollisionObject selection = Result;
			if (selection != null)
			{
				// Other entries are told apart by a different Index, so the edited object's own
				// stored name does not count as a duplicate.
				return RoboDataProviderN.ValidateName(
					selection.Name,
					_collObjs != null ? _collObjs.Where<CollisionObject>(x => selection.Index != x.Index).Select<CollisionObject, string>(x=>x.Name) : null,
					true);
			}
			return string.Empty;
		}
		protected void ShowErrorTooltipFor(UIElement placementTarget, object errorTooltipContent, int millisecondsAutoClose)
		{
			// One tooltip is created lazily and reused for every error.
			if (_errorTooltip == null)
			{
				_errorTooltip = new ErrorTooltip();
			}
			_errorTooltip.Show(placementTarget, errorTooltipContent, false, false, millisecondsAutoClose, PlacementMode.Bottom);
		}

		protected void HideErrorTooltip()
		{
			if (_errorTooltip != null)
			{
				_errorTooltip.Hide();
			}
		}

		#endregion
		#region member

		private RoboDataService _data;
		private CollisionObject[] _collObjs;
		private CollisionObject _result;
		private ErrorTooltip _errorTooltip;

		private static Type _myType = typeof(CollisionObjectPropertyWindow);
		public static readonly DependencyProperty EditAttachedProperty = DependencyProperty.Register("EditAttached", typeof(bool), _myType, new PropertyMetadata(false));
		public static readonly DependencyProperty EnableTeachProperty = DependencyProperty.Register("EnableTeach", typeof(bool), _myType, new PropertyMetadata(false));
		public static readonly DependencyProperty TitleWithIndexProperty = DependencyProperty.Register("TitleWithIndex", typeof(string), _myType);
		public static readonly DependencyProperty BtnOKContentProperty = DependencyProperty.Register("BtnOKContent", typeof(object), _myType, new PropertyMetadata(Jalvador.SharedLibrary.Properties.Localizable.StrOK));

		#endregion
	}
}
