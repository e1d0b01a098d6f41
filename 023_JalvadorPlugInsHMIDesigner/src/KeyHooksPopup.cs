/*
 * Edits a property's key hooks in a popup, one list row (KeyHookHost) per key event. The
 * constructor splits each stored hook into a separate row for its down event and for its up event,
 * then binds the rows to the list. Adding, deleting, retyping or dragging rows marks the popup
 * modified. ApplyAndClose merges the rows back into one KeyHook per key code and writes the
 * resulting KeyHookList to the property host. OpenSubEditor follows a search path to one row's
 * actions and opens the action editor on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;
using static Jalvador.TGDLib.ComponentDescriptor;
using static Jalvador.TGDLib.TGDData;
using Event = Jalvador.TGDLib.ComponentDescriptor.Event;
using EventActionList = Jalvador.HMIComponents.EventActionList;

namespace Jalvador.PlugIns.HMIDesigner
{
	public partial class KeyHooksPopup : EditorPopup
	{
		/// <summary>
		/// Passed on unchanged to the action popup editor that OpenSubEditor opens.
		/// </summary>
		private bool _selectAsError;
		/// <summary>
		/// Search path toward a nested action; when it is null, OpenSubEditor returns false.
		/// </summary>
		private List<SearchPath.Node> _subElement = null;
		private IHmiPropertyItemDescriptor _pid;
		private IPropertyHost _propHost;
		public override string HelpKeyword { get { return "HMI/KeyHooks"; } }
		public override IInputElement FocusTarget { get { return __HookList; } }
		/// <summary>
		/// A key with both a down and an up event appears here as two rows; this collection is the
		/// list's ItemsSource.
		/// </summary>
		private ObservableCollection<KeyHookHost> _keyHooks = new ObservableCollection<KeyHookHost>();
		private Validator _validator;
		/// <summary>
		/// Built on the first error and reused afterwards, so later calls keep the message it was
		/// first given.
		/// </summary>
		private IncompleteItemError _errorTooltipContent;

		public KeyHooksPopup(IHmiPropertyItemDescriptor pid, IValidatorInEditorContext validator, IEnumerable<SearchPath.Node> subElement = null, bool selectAsError = false)
		{
			_pid = pid;
			SetDefaultLockedState(false, true);
			_propHost = pid.PropertyHost;
			// Copied into a new list so the path can be indexed by position.
			_subElement = (subElement == null) ? null : new List<SearchPath.Node>(subElement);
			_selectAsError = selectAsError;

			string parentName = _propHost.Host.ContentName;

			InitializeComponent();

			// Must exist before the rows are built, since every row is given this wrapper.
			this._validator = new Validator(validator);
			var keyHooks = (_propHost.ValueHost as ValueHostKeyHooks)?.KeyHooks;
			if (keyHooks != null)
			{
				foreach (TGDData.KeyHook hook in keyHooks)
				{
					if (hook.DownEvent != null)
					{
						_keyHooks.Add(new KeyHookHost(parentName, hook.KeyCode, TGDData.KeyHook.EventType.Down, hook.DownEvent.Actions, _validator, OnEventListModified));
					}

					if (hook.UpEvent != null)
					{
						_keyHooks.Add(new KeyHookHost(parentName, hook.KeyCode, TGDData.KeyHook.EventType.Up, hook.UpEvent.Actions, _validator, OnEventListModified));
					}
				}
			}

			// Only rows that have actions are sent for scheduled validation.
			AsyncValidationHelper.ScheduleValidation(_keyHooks.Where(khh => khh.HasActions).Select(khh => khh.ActionList), _validator, parentName);

			__HookList.ItemsSource = _keyHooks;
			// Reset after loading so that the popup opens unmodified.
			IsModified = false;
		}


		private void OnEventListModified(object sender, EventArgs e)
		{
			this.IsModified = true;
		}


		/// <summary>
		/// Raises the sender's minimum size to its new size whenever that exceeds the popup's own
		/// minimum, so the content does not shrink back after it has grown.
		/// </summary>
		void OnContentSizeChanged(object sender, SizeChangedEventArgs a)
		{
			FrameworkElement fe = sender as FrameworkElement;
			if (a.NewSize.Height > MinHeight)
			{
				fe.MinHeight = a.NewSize.Height;
			}
			if (a.NewSize.Width > MinWidth)
			{
				fe.MinWidth = a.NewSize.Width;
			}
		}


		protected override void OnEnterPressed(KeyEventArgs e)
		{
			// Moves focus off a focused text box before applying, so that a value bound on focus
			// loss is pushed into its row first.
			TextBox tb = Keyboard.FocusedElement as TextBox;
			if (tb != null)
			{
				tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
			}
			_isClosedByKey = true;
			this.ApplyAndClose();
			e.Handled = true;
		}


		private void ShowErrorTooltip(string message)
		{
			if (_errorTooltipContent == null)
			{
				_errorTooltipContent = new IncompleteItemError(message);
			}
			__content.Header.ShowErrorToolTip(_errorTooltipContent);
		}

		/// <summary>
		/// Leaves evt untouched (possibly still null) when the list is null or empty; otherwise
		/// creates the event on first use, named after the enum value (for example "Down"), and
		/// appends each action's TGD string.
		/// </summary>
		private void AddToTgdEvent(ref Event evt, TGDData.KeyHook.EventType type, EventActionList eal)
		{
			if ((eal == null) || (eal.Actions.Count == 0))
			{
				return;
			}
			if (evt == null)
			{
				evt = new Event();
				evt.Name = Enum.GetName(typeof(TGDData.KeyHook.EventType), type);
			}
			foreach (EventActionBase item in eal.Actions)
			{
				evt.Actions.Add(new EventAction { Action = item.TGDString });
			}
		}

		public override void ApplyAndClose()
		{
			KeyHookList khl = null;
			// With no rows, an empty KeyHookList is written, which clears the hooks.
			if (_keyHooks.Count == 0)
			{
				khl = new KeyHookList();
			}
			else
			{
				int errors = 0;
				// Keyed by key code: a Down row and an Up row for code 65 merge into one KeyHook,
				// while two Down rows for 65 count as one error.
				Dictionary<uint, KeyHook> hooks = new Dictionary<uint, KeyHook>();
				foreach (KeyHookHost khh in _keyHooks)
				{
					// Rows without actions are dropped and never claim a key code.
					if (khh.HasActions)
					{
						KeyHook kh = null;
						if (!hooks.TryGetValue(khh.KeyCode, out kh))
						{
							kh = new KeyHook { KeyCode = khh.KeyCode };
							hooks[kh.KeyCode] = kh;
						}

						if (khh.Event == TGDData.KeyHook.EventType.Down)
						{
							if (kh.DownEvent != null)
							{
								errors++;
							}
							AddToTgdEvent(ref kh.DownEvent, khh.Event, khh.ActionList);
						}
						else if (khh.Event == TGDData.KeyHook.EventType.Up)
						{
							if (kh.UpEvent != null)
							{
								errors++;
							}
							AddToTgdEvent(ref kh.UpEvent, khh.Event, khh.ActionList);
						}
					}
				}

				// On any overlap the tooltip is shown and nothing is written, so the popup stays
				// open for correction.
				if (errors > 0)
				{
					ShowErrorTooltip(Jalvador.PlugIns.HMIDesigner.Properties.Localizable.StrOverlappingKeyHooks);
					return;
				}

				khl = new KeyHookList(hooks.Values);
			}

			_propHost.SetFromValueHolder(khl, _pid.Editor);
			ForceClose(false);
		}


		private void OnEventType_Click(object sender, RoutedEventArgs e)
		{
			FrameworkElement fe = sender as FrameworkElement;
			if (fe != null)
			{
				KeyHookHost khh = fe.DataContext as KeyHookHost;
				if (khh != null)
				{
					// The clicked element's Tag holds the event type to assign.
					khh.Event = (Jalvador.TGDLib.TGDData.KeyHook.EventType)fe.Tag;
				}
			}
		}

		private void OnAddNew_ButtonClick(object sender, RoutedEventArgs e)
		{
			// A new row starts with key code 0, a Down event and no actions.
			_keyHooks.Add(new KeyHookHost(_propHost.Host.ContentName, 0, TGDData.KeyHook.EventType.Down, null, _validator, OnEventListModified));
			OnEventListModified(this, EventArgs.Empty);
		}


		private void DeleteHook_Click(object sender, RoutedEventArgs e)
		{
			FrameworkElement fe = sender as FrameworkElement;
			if (fe != null)
			{
				KeyHookHost khh = fe.DataContext as KeyHookHost;
				if (khh != null)
				{
					_keyHooks.Remove(khh);
					OnEventListModified(this, EventArgs.Empty);
				}
			}
		}


		public override bool OpenSubEditor()
		{
			// Walks the path in three steps: the key-code node under "keyhooklist", then a
			// DownEvent or UpEvent node after it, then an "action" node. It returns false when any
			// step fails.
			if ((_subElement == null) || (_keyHooks == null) || (_keyHooks.Count == 0))
			{
				return false;
			}

			int code = -1;
			TGDData.KeyHook.EventType evtType = TGDData.KeyHook.EventType.Down;
			int actionIndex = -1;
			int i = SearchPath.FindNodeIndex(_subElement, "keyhooklist", "#KeyCode");
			if ((i < 0) || !_subElement[i].SelectedToInt(out code))
			{
				return false;
			}

			int j = SearchPath.FindNodeIndex(_subElement, "@DownEvent", null, i + 1);
			if (j > 0)
			{
				evtType = TGDData.KeyHook.EventType.Down;
			}
			else
			{
				j = SearchPath.FindNodeIndex(_subElement, "@UpEvent", null, i + 1);
				if (j > 0)
				{
					evtType = TGDData.KeyHook.EventType.Up;
				}
			}
			if (j < 0)
			{
				return false;
			}

			i = SearchPath.FindNodeIndex(_subElement, "action", "#", i + 1);
			if (i < 0)
			{
				return false;
			}

			// Takes the first row whose key code and event type both match.
			KeyHookHost khh = _keyHooks.FirstOrDefault(x => (x.KeyCode == code) && (x.Event == evtType) );
			if ((khh != null) && (khh.ActionList != null) && (khh.ActionList.Actions != null) && (khh.ActionList.Actions.Count >= actionIndex))
			{
				UIElement uie = GetKeyHookListItem(khh, "partBtnActions");
				IHmiEventItemDescriptor eid = uie.GetDataContext<IHmiEventItemDescriptor>();
				if ((eid != null) && StaticCommands.Cmd_SetActionList.CanExecute(eid, uie))
				{
					return PageEditor.OpenEventActionPopupEditor(eid, uie, PlacementMode.Bottom, false, _subElement, _selectAsError, true);
				}
			}
			return false;
		}

		private UIElement GetKeyHookListItem(KeyHookHost khh, string uiPartName)
		{
			// ContainerFromItem yields null while the row's container is not generated, in which
			// case this returns null.
			FrameworkElement fe = (FrameworkElement)__HookList.ItemContainerGenerator.ContainerFromItem(khh);
			if (fe != null)
			{
				return fe.FindVisualChildByName<Control>(uiPartName);
			}
			return null;
		}

		void DragGripper_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Drag and drop reorder rows inside _keyHooks; a drop always marks the popup modified.
			DragAndMoveManager<KeyHookHost>.StartDragging(this.__HookList, e);
		}

		void ItemsControl_Drop(object sender, DragEventArgs e)
		{
			DragAndMoveManager<KeyHookHost>.DoDrop(e, _keyHooks);
			this.IsModified = true;
		}

		/// <summary>
		/// Wraps the validator it is given, so that one fixed control name and one fixed event name
		/// on that control are reported as existing; every other query goes to the wrapped
		/// validator.
		/// </summary>
		private class Validator : ValidatorInEditorContextAggregate
		{
			private string EventNameDown = Enum.GetName(typeof(TGDData.KeyHook.EventType), TGDData.KeyHook.EventType.Down);
			private string EventNameUp = Enum.GetName(typeof(TGDData.KeyHook.EventType), TGDData.KeyHook.EventType.Up);

			public Validator(IValidatorInEditorContext original) : base(original) { }

			public override bool HasControl(string controlName, List<string> errorReport)
			{
				if (string.CompareOrdinal(controlName, "Page_host{3FA02AE3-65F9-4E17-9023-2375AEA47AF8}") == 0) { return true; }
				return base.HasControl(controlName, errorReport);
			}

			public override bool HasControlEvent(string controlName, string eventName, List<string> errorReport)
			{
				if ((string.CompareOrdinal(controlName, "Page_host{3FA02AE3-65F9-4E17-9023-2375AEA47AF8}") == 0) &&
					(string.CompareOrdinal(eventName, "[KeyHook_Event_00E85F47-0AED-4429-9F00-AB46D514FF53]") == 0))
				{
					return true;
				}
				return base.HasControlEvent(controlName, eventName, errorReport);
			}
		}
	}
}
