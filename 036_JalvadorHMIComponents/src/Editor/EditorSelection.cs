/*
 * EditorSelection keeps the ordered list of ControlHost objects selected in an HMIEditor. It can
 * widen a pick to whole groups, and it drives eight resize grippers plus one move gripper. Add,
 * Remove, Replace and Clear subscribe or unsubscribe control events, then raise SelectionChanged
 * and PropertyChanged for IsEmpty, EffectiveVisibility and the bounds names. Every change runs
 * inside a GripperUpdateHelper scope, which invalidates the cached bounds and marks the grippers
 * dirty; gripper visibility is recomputed once, when the outermost scope closes. Bounds is the
 * lazily computed union of the editor's per-control bounds, and it feeds moving, clipping to the
 * page and rendering the selection into a bitmap.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Jalvador.BaseLib;
using Jalvador.HMIComponents.Editor;
using Jalvador.HMIComponents.Properties;

using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using System.Windows.Controls;

namespace Jalvador.HMIComponents.Editor
{
	public class EditorSelection : INotifyPropertyChanged
	{
		#region Selected Control

		/// <summary>
		/// Selection in insertion order. The last entry is AnchorControl and gets the anchor icon
		/// when more than one control is selected. UpdateControlSelectedState also highlights the
		/// first entry.
		/// </summary>
		private readonly List<ControlHost> _selectedControls = new List<ControlHost>();
		private HMIEditor _editor;
		/// <summary>
		/// Resize grippers; gripper i is built from _dir[i] and _cursor[i], so the three arrays
		/// must stay the same length and order.
		/// </summary>
		private readonly Gripper[] _grippers = new Gripper[8];
		private Gripper _gripperMove;

		/// <summary>
		/// Paired by index with _cursor. For example, index 4 (North|West) and index 5 (South|East)
		/// both take Cursor_NorthWest because they lie on the same diagonal.
		/// </summary>
		static Direction[] _dir = new Direction[]
		   { Direction.North, Direction.South, Direction.East, Direction.West,
		  Direction.North | Direction.West, Direction.South | Direction.East,
		  Direction.South | Direction.West, Direction.North | Direction.East};

		static Cursor[] _cursor = new Cursor[]
								  {	HMIEditorResourceDictionary.Cursor_NorthSouth, HMIEditorResourceDictionary.Cursor_NorthSouth,
			HMIEditorResourceDictionary.Cursor_EastWest, HMIEditorResourceDictionary.Cursor_EastWest,
			HMIEditorResourceDictionary.Cursor_NorthWest, HMIEditorResourceDictionary.Cursor_NorthWest,
			HMIEditorResourceDictionary.Cursor_NorthEast, HMIEditorResourceDictionary.Cursor_NorthEast};

		internal const int _gripSize = 11;
		internal const int _gripMoveSize = 17;
		/// <summary>
		/// Cached result of CalcBounds. It is only meaningful while _boundsValid is true, and every
		/// GripperUpdateHelper clears that flag.
		/// </summary>
		private Rectangle _bounds;
		private bool _boundsValid;
		private bool _grippersNeedUpdate;
		/// <summary>
		/// Nesting depth of open GripperUpdateHelper scopes; DoGripperUpdate runs only when this
		/// count falls back to zero.
		/// </summary>
		private int _gripperUpdateLockCount;
		private bool _isVisible;
		/// <summary>
		/// Last computed move-gripper permission; UpdateMoveGripperVisibility changes the move
		/// gripper only when this value flips.
		/// </summary>
		private bool _gripperMoveAllowed;

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		public HMIEditor Editor { get { return _editor; } }

		public Gripper GripperMove { get { return _gripperMove; } }

		public IReadOnlyList<Gripper> Grippers { get { return _grippers; } }

		/// <summary>
		/// All eight resize grippers share one image and differ only in cursor and direction; a
		/// null editor throws ArgumentNullException.
		/// </summary>
		public EditorSelection(HMIEditor editor)
		{
			if (editor == null)
				throw new ArgumentNullException("editor");

			_editor = editor;
			UIElements.IImageGObject _resize = UIElements.GripperImage;
			for (int i = 0; i < _grippers.Length; ++i)
				_grippers[i] = new Gripper(_resize, _cursor[i], _dir[i]);
			_gripperMove = new Gripper(UIElements.GripperMoveImage, HMIEditorResourceDictionary.Cursor_DragMove, Direction.Center);
		}

		/// <summary>
		/// Ungrouped controls pass through as they are. The first member seen with a given
		/// outermost group id pulls in every ControlHost in Editor.GetAllHosts with that id, in the
		/// editor's order, and later members of the same group are skipped. Example: [A (no group),
		/// B (group g)], with hosts C and B in g, gives [A, C, B].
		/// </summary>
		private List<ControlHost> GetGroupRelated(IEnumerable<ControlHost> members)
		{
			var res = new List<ControlHost>(1);
			var processedGroups = new List<string>();
			foreach (var ctrl in members)
			{
				var groupId = ctrl.OutmostGroupId;
				if (groupId == null)
					res.Add(ctrl);
				else if (!processedGroups.Contains(groupId))
				{
					processedGroups.Add(groupId);
					foreach (var ch in this.Editor.GetAllHosts)
						if (ch is ControlHost cth && cth.OutmostGroupId == groupId)
							res.Add(cth);
				}
			}
			return res;
		}

		/// <summary>
		/// Add control to selection
		/// If control was already selected, does nothing
		/// </summary>
		/// <param name="c"></param>
		public void Add( ControlHost c, bool respectGrouping)
		{
			// The scope covers the whole method, so the grippers update once even when the group
			// branch calls Add again.
			using (new GripperUpdateHelper(this))
			{
				// An already selected control returns at once, even if some of its group mates are
				// not selected.
				if (_selectedControls.Contains(c))
					return;

				// Same as respectGrouping && c.OutmostGroupId != null. Group members come from the
				// editor and are added with grouping off, so expansion happens only once.
				if (respectGrouping ? c.OutmostGroupId != null : false)
				{
					var members = _editor.GetGroupRelated(c);
					Add(members, false);
				}
				else
				{
					_selectedControls.Add(c);
					SubscribeElement(c);
					if (!Visible)
						Visible = true;
					RaiseSelectionChanged();
					// IsEmpty and EffectiveVisibility can only change on the step from zero to one
					// control.
					if (_selectedControls.Count == 1)
					{
						NotifyPropertyChanged("IsEmpty");
						NotifyPropertyChanged("EffectiveVisibility");
					}
				}
			}
		}

		// Do nothing for repeated insert
		internal void Add( IEnumerable<ControlHost> list, bool respectGrouping)
		{
			// If any entry is grouped, the whole list goes through GetGroupRelated and re-enters
			// with grouping off, so the recursion stops after one level.
			if (respectGrouping)
			{
				if (list.Any(x => x.OutmostGroupId != null))
				{
					var members = GetGroupRelated(list);
					Add(members, false);
					return;
				}
			}
			using (new GripperUpdateHelper(this))
			{
				// Taking the count before the loop shows whether anything was added; input that
				// holds only duplicates raises no events.
				int count = _selectedControls.Count;
				foreach (var c in list)
				{
					if (!_selectedControls.Contains(c))
					{
						_selectedControls.Add(c);
						SubscribeElement(c);
					}
				}
				if (count != _selectedControls.Count)
				{
					if (!Visible)
						Visible = true;
					RaiseSelectionChanged();

					// After at least one addition the count cannot be zero, so this fires only
					// when the selection was empty before.
					if (_selectedControls.Count == 0 || count == 0)
					{
						NotifyPropertyChanged("IsEmpty");
						NotifyPropertyChanged("EffectiveVisibility");
					}

				}
			}
		}

		/// <summary>
		/// Called from SubscribeElement after c has been appended. With two or more controls
		/// selected, both c and the first entry get the border highlight, because the first may
		/// have been alone and unhighlighted. With a single control, the highlight is cleared.
		/// </summary>
		private void UpdateControlSelectedState(ControlHost c)
		{
			if (_selectedControls.Count > 1)
			{
				c.SetVisualEffect(ControlHost.VisualEffect.BorderHighlight, true);
				_selectedControls[0].SetVisualEffect(ControlHost.VisualEffect.BorderHighlight, true);
			}
			else
				c.SetVisualEffect(ControlHost.VisualEffect.BorderHighlight, false);
		}

		/// <summary>
		/// Remove control from the selection
		/// Nothing happens if control is not currently selected
		/// </summary>
		/// <param name="c"></param>
		public void Remove(ControlHost c, bool respectGrouping)
		{
			// Membership is checked before group expansion, so passing an unselected group member
			// does nothing even if its group mates are selected.
			if (!_selectedControls.Contains(c))
				return;

			if (respectGrouping && c.OutmostGroupId != null)
			{
				var members = _editor.GetGroupRelated(c);
				Remove(members, false);
			}
			else
			{
				using (new GripperUpdateHelper(this))
				{
					_selectedControls.Remove(c);
					UnSubscribeElement(c);
					RaiseSelectionChanged();
					// Emptying the selection hides it before IsEmpty and EffectiveVisibility are
					// reported.
					if (_selectedControls.Count == 0)
					{
						Visible = false;
						NotifyPropertyChanged("IsEmpty");
						NotifyPropertyChanged("EffectiveVisibility");
					}
				}
			}
		}

		// Do nothing for unexisting members
		internal void Remove(IEnumerable<ControlHost> list, bool respectGrouping)
		{
			if (respectGrouping)
			{
				if (list.Any(x => x.OutmostGroupId != null))
				{
					var members = GetGroupRelated(list);
					Remove(members, false);
					return;
				}
			}
			using (new GripperUpdateHelper(this))
			{
				// Comparing the count before and after the loop keeps input that contains only
				// unselected controls free of events.
				int count = _selectedControls.Count;
				foreach (var c in list)
				{
					if (_selectedControls.Contains(c))
					{
						_selectedControls.Remove(c);
						UnSubscribeElement(c);
					}
				}
				if (count != _selectedControls.Count)
				{
					// Visible is set before SelectionChanged fires, so handlers already see the
					// hidden state.
					if (_selectedControls.Count == 0)
						Visible = false;
					RaiseSelectionChanged();
					if (_selectedControls.Count == 0)
					{
						NotifyPropertyChanged("IsEmpty");
						NotifyPropertyChanged("EffectiveVisibility");
					}
				}
			}
		}

		/// <summary>
		/// Remove all controls from selection
		/// </summary>
		public void Clear()
		{
			if (_selectedControls.Count > 0)
			{
				using (new GripperUpdateHelper(this))
				{
					// Every control is unsubscribed before the list is cleared; an empty selection
					// returns early with no events.
					foreach (var c in _selectedControls)
						UnSubscribeElement(c);
					_selectedControls.Clear();
					Visible = false;
					RaiseSelectionChanged();
					NotifyPropertyChanged("IsEmpty");
					NotifyPropertyChanged("EffectiveVisibility");
				}
			}
		}

		/// <summary>
		/// Keeps controls found in both lists, unsubscribes and drops the rest, then appends new
		/// ones in newSelection order; null clears. If emptiness is unchanged and the selection is
		/// not empty, SelectionChanged fires even when the contents are the same. Going from empty
		/// to empty raises nothing. A change in emptiness also notifies IsEmpty and
		/// EffectiveVisibility.
		/// </summary>
		public void Replace(IEnumerable<ControlHost> newSelection, bool respectGrouping)
		{
			using (new GripperUpdateHelper(this))
			{
				if (newSelection == null)
					Clear();
				else
				{
					if (respectGrouping)
					{
						if (newSelection.Any(x => x.OutmostGroupId != null))
						{
							// Returning inside the using still disposes this scope; the nested
							// call has already run UpdateHighlightedState.
							Replace(GetGroupRelated(newSelection), false);
							return;
						}
					}

					bool isEmpty = this.IsEmpty;
					int i = 0;
					// The index advances only when an entry is kept, because RemoveAt shifts the
					// next entry into position i.
					while (i < _selectedControls.Count)
					{
						var c = _selectedControls[i];
						if (!newSelection.Contains(c))
						{
							UnSubscribeElement(c);
							_selectedControls.RemoveAt(i);
						}
						else
							++i;
					}
					foreach (var c in newSelection)
					{
						if (!_selectedControls.Contains(c))
						{
							SubscribeElement(c);
							_selectedControls.Add(c);
						}
					}
					Visible = !IsEmpty;
					if (isEmpty == IsEmpty)
					{
						if (!isEmpty)
							RaiseSelectionChanged();
					}
					else
					{
						NotifyPropertyChanged("IsEmpty");
						NotifyPropertyChanged("EffectiveVisibility");
						RaiseSelectionChanged();
					}
				}
				// Resets the border highlight on every selected control to match whether more than
				// one is selected.
				UpdateHighlightedState();
			}
		}

		/// <summary>
		/// Removes every entry except newSelection. If newSelection was already selected it keeps
		/// its place; otherwise it is appended. When grouping applies, the editor's group members
		/// are passed to the list overload.
		/// </summary>
		public void Replace(ControlHost newSelection, bool respectGrouping)
		{
			using (new GripperUpdateHelper(this))
			{
				if (newSelection == null)
					Clear();
				else
				{
					if (respectGrouping && newSelection.OutmostGroupId != null)
					{
						var members = _editor.GetGroupRelated(newSelection);
						Replace(members, false);
						return;
					}

					bool isEmpty = this.IsEmpty;
					int i = 0;
					while (i < _selectedControls.Count)
					{
						var c = _selectedControls[i];
						if (c != newSelection)
						{
							UnSubscribeElement(c);
							_selectedControls.RemoveAt(i);
						}
						else
							++i;
					}
					if (_selectedControls.Count == 0)
					{
						SubscribeElement(newSelection);
						_selectedControls.Add(newSelection);
					}
					Visible = !IsEmpty;
					if (isEmpty == IsEmpty)
					{
						if (!isEmpty)
							RaiseSelectionChanged();
					}
					else
					{
						NotifyPropertyChanged("IsEmpty");
						NotifyPropertyChanged("EffectiveVisibility");
						RaiseSelectionChanged();
					}
				}
				UpdateHighlightedState();
			}
		}

		/// <summary>
		/// sizeChanged false skips Width and Height; the Location setter uses this after a pure
		/// move.
		/// </summary>
		private void NotifyBoundsChanged(bool sizeChanged = true)
		{
			NotifyPropertyChanged("Bounds");
			NotifyPropertyChanged("Location");
			NotifyPropertyChanged("Left");
			NotifyPropertyChanged("Top");
			if (sizeChanged)
			{
				NotifyPropertyChanged("Width");
				NotifyPropertyChanged("Height");
			}
		}

		// gripper update - begin
		public struct GripperUpdateHelper : IDisposable
		{
			private EditorSelection _context;

			public GripperUpdateHelper(EditorSelection context)
			{
				if (context == null)
					throw new ArgumentNullException("context");
				_context = context;
				_context._gripperUpdateLockCount++;
				_context._grippersNeedUpdate = true;
				_context._boundsValid = false;
			}

			void IDisposable.Dispose()
			{
				if (--_context._gripperUpdateLockCount == 0)
					_context.DoGripperUpdate();
			}
		}

		private void SubscribeElement(ControlHost c)
		{
			using (new GripperUpdateHelper(this))
			{
				// These handlers invalidate the bounds when the control moves or is reparented,
				// and drop the control when it is disposed.
				c.ContentBoundsChanged += Control_BoundsChanged;
				c.PropertyChanged += Control_PropertyChanged;
				c.Disposed += Control_Disposed;
				UpdateControlSelectedState(c);
			}
		}

		private void UnSubscribeElement(ControlHost c)
		{
			using (new GripperUpdateHelper(this))
			{
				c.ContentBoundsChanged -= Control_BoundsChanged;
				c.PropertyChanged -= Control_PropertyChanged;
				c.Disposed -= Control_Disposed;
				// Clears both the highlight and the anchor icon flags in one call.
				c.SetVisualEffect(ControlHost.VisualEffect.BorderHighlight | ControlHost.VisualEffect.AnchorIcon, false);
			}
		}

		private void UpdateMoveGripperVisibility()
		{
			// The move gripper is offered only for exactly one selected control that is a
			// container with content.
			bool moveAllowed = _selectedControls.Count == 1 && _selectedControls[0].IsContainerWithContent;
			if (_gripperMoveAllowed != moveAllowed)
			{
				_gripperMoveAllowed = moveAllowed;
				_gripperMove.Visibility = Visible && _gripperMoveAllowed ? Visibility.Visible : Visibility.Hidden;
			}
		}

		/// <summary>
		/// Union of the editor's bounds for every selected control. Example: (0,0,10,10) and
		/// (20,5,10,10) give left 0, top 0, right 30, bottom 15, so the result is (0,0,30,15). An
		/// empty selection returns Rectangle.Empty.
		/// </summary>
		private Rectangle CalcBounds()
		{
			if (_selectedControls.Count == 0)
				return Rectangle.Empty;

			int left = Int32.MaxValue;
			int right = Int32.MinValue;
			int top = Int32.MaxValue;
			int bottom = Int32.MinValue;
			foreach (var c in _selectedControls)
			{
				var b = _editor.GetBounds(c);
				if (left > b.Left)
					left = b.Left;
				if (right < b.Right)
					right = b.Right;
				if (top > b.Top)
					top = b.Top;
				if (bottom < b.Bottom)
					bottom = b.Bottom;
			}
			return new Rectangle(left, top, right - left, bottom - top);
		}

		public Rectangle Bounds
		{
			get
			{
				// _boundsValid is set before notifying, so handlers that read Bounds get the
				// cached value. Each recompute notifies, even when the rectangle is unchanged.
				if (!_boundsValid)
				{
					_bounds = CalcBounds();
					_boundsValid = true;
					NotifyBoundsChanged();
				}
				return _bounds;
			}
		}

		public double Left { get { return Bounds.Left; } }

		public double Top { get { return Bounds.Top; } }

		public double Width { get { return Bounds.Width; } }

		public double Height { get { return Bounds.Height; } }

		public System.Drawing.Point Location
		{
			get { return Bounds.Location; }
			set
			{
				var location = Bounds.Location;
				if (value != location)
				{
					// The whole move is one undo step; finally closes the group even if moving
					// throws.
					_editor.OpenUndoGroup(Localizable.StrMoveSelected);
					try
					{
						MoveSelectedTo(value);
						NotifyBoundsChanged(false);
					}
					finally
					{
						_editor.CloseUndoGroup();
					}
				}
			}
		}

		public IReadOnlyList<ControlHost> SelectedControls
		{
			get { return _selectedControls; }
			// Assignment goes through Replace with grouping on, so assigning one group member
			// selects its whole group.
			set { Replace(value, true); }
		}

		public int ControlsCount
		{
			get { return _selectedControls.Count(); }
		}

		/// <summary>
		/// Returns list of selected controls without regard for the items contained by others
		/// </summary>
		/// <returns></returns>
		public List<ControlHost> GetSelectedRootsOnly()
		{
			PageHost page = _editor.PageHost;
			var selActual = _selectedControls.ToList();
			for (int i = 0; i < selActual.Count; ++i)
			{
				var chp = selActual[i];
				for (var p = chp; p.Parent != page && p.Parent != null; p = p.Parent)
				{
					var cParent = p.Parent;
					if (selActual.Contains(cParent))
					{
						selActual.RemoveAt(i);
						--i;
						break;
					}
				}
			}
			return selActual;
		}

		private void Control_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Parent")
			{
				// An empty scope is enough to invalidate the bounds and refresh the grippers after
				// a reparent.
				using (new GripperUpdateHelper(this))
				{
				}
			}
		}

		private void Control_BoundsChanged(object sender, EventArgs args)
		{
			using (new GripperUpdateHelper(this))
			{
			}
		}

		private void Control_Disposed(object sender, System.EventArgs args)
		{
			// A disposed control is removed without group expansion; the outer scope batches the
			// gripper refresh.
			using (new GripperUpdateHelper(this))
			{
				ControlHost c = sender as ControlHost;
				Remove(c , false);
			}
		}

		/// <summary>
		/// Does work only when the dirty flag is set. Reading Bounds here recomputes it if
		/// invalidated. A non-negative size shows or hides the resize grippers according to
		/// _isVisible; otherwise all grippers are hidden. Exceptions are swallowed.
		/// </summary>
		private void DoGripperUpdate()
		{
			try
			{
				if (_grippersNeedUpdate)
				{
					_grippersNeedUpdate = false;
					// grippers should be active ?
					if (Bounds.Width >= 0 && Bounds.Height >= 0)
					{
						foreach (var g in _grippers)
							g.Visibility = _isVisible ? Visibility.Visible : Visibility.Hidden;
						UpdateMoveGripperVisibility();
					}
					else
					{
						foreach (var r in _grippers)
							r.Visibility = Visibility.Hidden;
						_gripperMove.Visibility = Visibility.Hidden;
					}
				}
			}
			catch (Exception)
			{
			}
		}
		// gripper update - end

		// group moves
		internal void ApplyPositionChange(IEnumerable<ControlPosition> m)
		{
			// Bounds is read once before the changes are applied. bounds1 reflects the new
			// positions only if applying them raised ContentBoundsChanged, which invalidates the
			// cache through Control_BoundsChanged.
			if (m.Any())
			{
				using (new GripperUpdateHelper(this))
				{
					var bounds = Bounds;// force bounds calculation
					using (_editor.Dispatcher.DisableProcessing())
					{
						foreach (var c in m)
							c.ApplyToControl();
						var bounds1 = Bounds;
						_editor.FireMousePosChanged(bounds1.X, bounds1.Y);
					}
				}
			}
		}

		/// <summary>
		/// Moves selection, places moved controls inside of newParent and makes
		/// them invisible for layout if needed
		/// newParent may be null
		/// </summary>
		/// <param name="dx"></param>
		/// <param name="dy"></param>
		/// <param name="newParent"></param>
		/// <param name="constrainToPage"></param>
		public void MoveSelected(int dx, int dy, ControlHost newParent, bool constrainToPage)
		{
			if (_selectedControls.Count == 0)
				return;
			// ClipMoved gives the correction that keeps the moved bounds on the page; int.MaxValue
			// means that axis cannot be fitted and is left alone. Example: page (0,0,100,100),
			// bounds (90,10,20,20), dx 0: right edge 110 gives retX -10, so dx becomes -10.
			if (constrainToPage)
			{
				// apply constraint
				var r = Bounds;
				r.Offset(dx, dy);
				var page = _editor.PageHost.ContentBounds;
				var reduce = ClipMoved(r, page);
				if (reduce.X != 0 && reduce.X != int.MaxValue)
					dx += reduce.X;
				if (reduce.Y != 0 && reduce.Y != int.MaxValue)
					dy += reduce.Y;
			}
			if (dx == 0 && dy == 0)
				return;
			using (new GripperUpdateHelper(this))
			{
				if (newParent != null)
					newParent.ContentSuspendLayout();
				int compactIndex = 0;
				// we move controls in reverse order, so that pasted objects will move with control group properly
				List<ControlHost> listSorted = new List<ControlHost>(_selectedControls);
				listSorted.Sort(ControlHost.CompareAbsZOrder);
				foreach (var c in listSorted)
				{
					// A control whose ancestor is also selected already moves with that ancestor;
					// offsetting it too would move it twice.
					bool subObj = false;
					// check if this object is subobject
					for (ControlHost p = c.Parent; p != null && p != _editor.PageHost; p = p.Parent)
					{
						if (listSorted.Contains(p))
						{
							subObj = true;
							break;
						}
					}
					
					if (!subObj)
					{
						// The location is read before reparenting. Reparented controls get
						// consecutive ChildIndex values from 0, in sorted order.
						Point loc = _editor.GetLocation(c);
						if (newParent != null && c.Parent != newParent)
						{
							c.Parent = newParent;
							c.ChildIndex = compactIndex++;
						}
						loc.Offset(dx, dy);
						_editor.SetLocation(c, loc);
					}
				}
				if (newParent != null)
					newParent.ContentResumeLayout(true);
			}
		}

		/// <summary>
		/// Converts a target top-left corner into a delta. Example: bounds at (10,20) and off
		/// (15,5) give dx 5, dy -15. There is no page constraint and no reparenting.
		/// </summary>
		public void MoveSelectedTo(Point off)
		{
			var delta = Bounds.Location;
			delta.X = off.X - delta.X;
			delta.Y = off.Y - delta.Y;
			if (delta.X != 0 || delta.Y != 0)
				MoveSelected(delta.X, delta.Y, null, false);
		}

		/// <summary>
		/// Per axis, returns the shift that brings target inside area: 0 if it already fits,
		/// int.MaxValue if it overhangs both sides or has no room to shift. Example: area
		/// (0,0,100,100), target x -5, width 20: moveX 5, moveInvX -85, so retX is 5.
		/// </summary>
		private Point ClipMoved(Rectangle target, Rectangle area)
		{
			int moveX = area.Left - target.Left;
			int moveInvX = target.Right - area.Right;
			int moveY = area.Top - target.Top;
			int moveInvY = target.Bottom - area.Bottom;
			int retX = 0, retY = 0;
			if (moveX > 0)
				retX = moveInvX < 0 && moveX <= -moveInvX ? moveX : int.MaxValue;
			if (moveInvX > 0)
				retX = (moveX < 0 && moveInvX <= -moveX) ? -moveInvX : int.MaxValue;
			if (moveY > 0)
				retY = moveInvY < 0 && moveY <= -moveInvY ? moveY : int.MaxValue;
			if (moveInvY > 0)
				retY = moveY < 0 && moveInvY <= -moveY ? -moveInvY : int.MaxValue;
			return new Point(retX, retY);
		}

		/// <summary>
		/// All moves form one undo group. With moveAll, every control shifts by the group's
		/// correction. Where an axis of the group cannot fit, or when moveAll is false, each
		/// control is then clipped on its own.
		/// </summary>
		public void MoveSelectedInsideView(bool moveAll)
		{
			if (_selectedControls.Count == 0)
				return;
			var target = Bounds;
			var area = _editor.PageHost.ContentBounds;

			var reduce = ClipMoved(target, area);
			if (reduce.X == 0 && reduce.Y == 0)
				return;

			using (new Jalvador.BaseLib.UndoGroupScope( _editor.UndoStack, "BringSelectedInsideView"))
			{
				using (_editor.EditorCanvas.Dispatcher.DisableProcessing())
				{
					if (moveAll)
					{
						int moveAllX = reduce.X != int.MaxValue ? reduce.X : 0;
						int moveAllY = reduce.Y != int.MaxValue ? reduce.Y : 0;
						if (moveAllX != 0 || moveAllY != 0)
						{
							foreach (var c in _selectedControls)
							{
								var cb = c.ContentBounds;
								cb.X += moveAllX;
								cb.Y += moveAllY;
								c.ContentBounds = cb;
							}
						}
					}
					if (!moveAll || reduce.X == int.MaxValue || reduce.Y == int.MaxValue)
					{
						foreach (var c in _selectedControls)
						{
							target = c.ContentBounds;
							reduce = ClipMoved(target, area);
							int moveX = reduce.X != int.MaxValue ? reduce.X : 0;
							int moveY = reduce.Y != int.MaxValue ? reduce.Y : 0;
							if (moveX != 0 || moveY != 0)
							{
								var cb = c.ContentBounds;
								var p = cb.Location;
								p.X += moveX;
								p.Y += moveY;
								cb.Location = p;
								c.ContentBounds = cb;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Reuses the caller's list when one is given. Sorts by ChildIndex, highest first;
		/// List.Sort does not keep the order of equal indexes.
		/// </summary>
		internal void GetSortedSelection(ref List<ControlHost> result)
		{
			if (result == null)
				result = new List<ControlHost>(SelectedControls);
			else
			{
				result.Clear();
				result.AddRange(SelectedControls);
			}
			result.Sort((a, b) => a.ChildIndex > b.ChildIndex ? -1 : a.ChildIndex < b.ChildIndex ? 1 : 0);
		}

		/// <summary>
		/// Renders the selected controls into bitmap with opacity between 0 and 1.0
		/// </summary>
		/// <param name="image"></param>
		/// <param name="controlOpacity"></param>
		public void DrawToBitmap(ref RenderTargetBitmap image, double controlOpacity)
		{
			// use selection bounds
			var bounds = Bounds;
			image = UIElements.ResizeBitmap(bounds.Size.Width, bounds.Size.Height, image);
			if (image != null)
			{
				int left = bounds.X;
				int top = bounds.Y;
				DrawingVisual dv = new DrawingVisual();
				var drawingContext = dv.RenderOpen();
				try
				{
					// get selection, sorted by z-order
					List<ControlHost> selection = null;
					GetSortedSelection(ref selection);
					// Opacity is pushed only when it differs from 1.0 and popped under the same
					// test, so push and pop stay balanced.
					if (controlOpacity != 1.0)
						drawingContext.PushOpacity(controlOpacity);
					foreach (var c in selection)
					{
						if (c.VisibleInEditor)
						{
							var cb = _editor.GetBounds(c);
							cb.X -= left;
							cb.Y -= top;
							c.DrawToContext(drawingContext, cb.X, cb.Y, null);
						}
					}
					if (controlOpacity != 1.0)
						drawingContext.Pop();
				}
				finally
				{
					// Closing in finally ends the drawing context even if a control throws; the
					// visual is rendered only after it is closed.
					drawingContext.Close();
				}
				image.Clear();
				image.Render(dv);
			}
		}

		/// <summary>
		/// Raw flag, independent of the control count. The setter runs in a gripper scope so that a
		/// change refreshes the grippers.
		/// </summary>
		public bool Visible
		{
			get
			{
				return _isVisible;

			}
			set
			{
				if (_isVisible != value)
				{
					using (new GripperUpdateHelper(this))
					{
						_isVisible = value;
						NotifyPropertyChanged("Visible");
						NotifyPropertyChanged("EffectiveVisibility");
					}
				}
			}
		}

		public System.Windows.Visibility EffectiveVisibility
		{
			get
			{
				// Unlike Visible, this also requires at least one selected control.
				return _isVisible && _selectedControls.Count > 0 ? Visibility.Visible : Visibility.Hidden;
			}
		}

		public bool Contains(ControlHost c)
		{
			return _selectedControls.Contains(c);
		}

		public void UpdateHighlightedState()
		{
			bool highlight = _selectedControls.Count > 1;
			foreach (var c in _selectedControls)
			{
				c.SetVisualEffect(ControlHost.VisualEffect.BorderHighlight, highlight);
			}
		}

		/// <summary>
		/// Adds every host except the page and highlights all of them, including ones already
		/// selected. added equals the count only when the selection was empty before.
		/// </summary>
		internal void SelectAll()
		{
			using (new GripperUpdateHelper(this))
			{
				int added = 0;
				// ignore page itself
				foreach (var ch in _editor.Hosts.Where(h => h != _editor.PageHost))
				{
					ch.SetVisualEffect(ControlHost.VisualEffect.BorderHighlight, true);
					if (!_selectedControls.Contains(ch))
					{
						++added;
						_selectedControls.Add(ch);
						SubscribeElement(ch);
					}
				}
				Visible = _selectedControls.Count > 0;
				if (added > 0)
				{
					if (added == _selectedControls.Count)
					{
						NotifyPropertyChanged("IsEmpty");
						NotifyPropertyChanged("EffectiveVisibility");
					}
					RaiseSelectionChanged();
				}
			}
		}

		public void HideForEditing(bool hide)
		{
			if (_selectedControls.Count == 0)
				return;
			using (_editor.Dispatcher.DisableProcessing())
			{
				bool undoGroup = false;
				// change VisibleInEditor flag, open undo scope if there are changes in more than 2 objects
				if (_selectedControls.Count(x => (x.VisibleInEditor != !hide)) > 2)
					undoGroup = _editor.OpenUndoGroup(Jalvador.HMIComponents.Properties.Localizable.StrHideForEditing);
				foreach (var c in _selectedControls)
					c.VisibleInEditor = !hide;
				if (undoGroup)
					_editor.CloseUndoGroup();
			}
		}

		#endregion

		public bool IsEmpty
		{
			get
			{
				return !_selectedControls.Any();
			}
		}

		public event EventHandler SelectionChanged;

		/// <summary>
		/// Copies the handler to a local before calling it, then refreshes the anchor icon.
		/// </summary>
		private void RaiseSelectionChanged()
		{
			var h = SelectionChanged;
			if (h != null)
				h(this, EventArgs.Empty);
			UpdateAnchorControlState();
		}

		/// <summary>
		/// Builds the visible non-page hosts in display order and collapses each group to its first
		/// occurrence, mapping the first visible selected control to the slot of its group. Steps
		/// back one slot, wrapping around. Example: [A, G1, G2, B], with G1 and G2 in group g and B
		/// selected, collapses to [A, G1, B]; the index goes from 2 to 1, and Replace selects the
		/// whole group. Nothing happens when the selection holds at least as many controls as the
		/// list.
		/// </summary>
		public void SelectPrev()
		{
			var page = _editor.PageHost;
			var editorFlat = _editor.Hosts.Where(h => h != _editor.PageHost && h.GetTreeVisibleInEditor()).ToList();
			int editorFlatCount = editorFlat.Count;
			// select last host - it is in display order
			if (IsEmpty)
			{
				if (editorFlatCount > 0)
				{
					var last = editorFlat.Last();
					if (last != null)
						Add(last, true);
				}
			}
			else
			{
				if (ControlsCount < editorFlatCount)
				{
					// get selection - remove all that become group items
					int index = -1;
					var firstSelected = _selectedControls.FirstOrDefault(h => h.GetTreeVisibleInEditor());
					for (int i = 0; i < editorFlat.Count; ++i)
					{
						var item = editorFlat[i];
						string groupId = item.OutmostGroupId;
						// remove group controls from collection
						if (groupId != null)         // grouped ?
						{
							int j = i + 1;
							while (j < editorFlat.Count)
							{
								if (editorFlat[j].OutmostGroupId == groupId)
								{
									if (editorFlat[j] == firstSelected)
										index = i;
									editorFlat.RemoveAt(j);
								}
								else
									++j;
							}
						}
						if (item == firstSelected)
							index = i;
					}
					// A selected control not found leaves index at -1, which becomes -2 and wraps
					// to the last slot.
					if ((index = index - 1) < 0)
						index = editorFlat.Count - 1;
					Replace(editorFlat[index], true);
				}
			}
		}

		/// <summary>
		/// Mirrors SelectPrev but starts from the last visible selected control and steps forward.
		/// A control not found leaves index at -1, which becomes 0, the first slot.
		/// </summary>
		public void SelectNext()
		{
			var editorFlat = _editor.Hosts.Where(h => h != _editor.PageHost && h.GetTreeVisibleInEditor()).ToList();
			int editorFlatCount = editorFlat.Count;
			// select first host - it is in display order
			if (IsEmpty)
			{
				if (editorFlatCount > 0)
				{
					var first = editorFlat.First();
					if (first != null)
						Add(first, true);
				}
			}
			else
			{
				if (ControlsCount < editorFlatCount)
				{
					// get selection - remove all that become group items
					int index = -1;
					var lastSelected = _selectedControls.LastOrDefault(h => h.GetTreeVisibleInEditor());
					for (int i = 0; i < editorFlat.Count;++i)
					{
						var item = editorFlat[i];
						string groupId = item.OutmostGroupId;
						// remove group controls from collection
						if (groupId != null)         // grouped ?
						{
							int j = i + 1;
							while (j < editorFlat.Count)
							{
								if (editorFlat[j].OutmostGroupId == groupId)	// remove all group memebers
								{
									if (editorFlat[j] == lastSelected)
										index = i;
									editorFlat.RemoveAt(j);
								}
								else
									++j;
							}
						}
						if (item == lastSelected)
							index = i;
					}
					if ((index = index + 1) >= editorFlat.Count)
						index = 0;
					Replace(editorFlat[index], true);
				}
			}
		}

		/// <summary>
		/// The most recently appended control, or null when the selection is empty.
		/// </summary>
		public ControlHost AnchorControl
		{
			get
			{
				if (_selectedControls.Count > 0)
					return _selectedControls[_selectedControls.Count - 1];
				return null;
			}
		}

		/// <summary>
		/// Group anchor is the last selected member of the group
		/// </summary>
		void UpdateAnchorControlState()
		{
			// The icon is cleared on every entry first, then set on the last one only when more
			// than one control is selected.
			ControlHost anchor = null;
			foreach (var item in _selectedControls)
			{
				anchor = item;
				anchor.SetVisualEffect(ControlHost.VisualEffect.AnchorIcon, false);
			}
			if (anchor != null && _selectedControls.Count > 1)
				anchor.SetVisualEffect(ControlHost.VisualEffect.AnchorIcon, true);
		}
		
		/// <summary>
		/// The selection is cleared now and restored when the returned object is disposed.
		/// </summary>
		public IDisposable PreserveSelection() => new PreserveSelectionContainer(this);

		/// <summary>
		/// Snapshots the selection and listens for Disposed, so controls disposed in the meantime
		/// are left out of the restore. Dispose clears the selection, re-adds the survivors without
		/// group expansion and unsubscribes from them.
		/// </summary>
		public class PreserveSelectionContainer : IDisposable
		{
			private readonly List<ControlHost> _selectedItems;
			private EditorSelection _editorSelection;

			internal PreserveSelectionContainer(EditorSelection selection)
			{
				_editorSelection = selection;
				_selectedItems = selection.SelectedControls.ToList();
				_selectedItems.ForEach(item => item.Disposed += ControlHost_Disposed);
				selection.Clear();
			}

			private void ControlHost_Disposed(object sender, EventArgs args)
			{
				var ch = sender as ControlHost;
				if (ch != null)
					Remove(ch);
			}

			private void Remove(ControlHost ch)
			{
				ch.Disposed -= ControlHost_Disposed;
				_selectedItems.Remove(ch);
			}

			public void Dispose()
			{
				_editorSelection.Clear();
				if (_selectedItems.Count > 0)
				{
					_editorSelection.Add(_selectedItems, false);
					// Iterates over a copy because Remove changes _selectedItems.
					_selectedItems.ToList().ForEach(item => Remove(item));
				}
				_editorSelection = null;
			}
		}
	}
}
