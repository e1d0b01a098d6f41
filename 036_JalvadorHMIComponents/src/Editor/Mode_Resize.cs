/*
 * Resizes the selection by dragging a gripper, and also offers a one-shot resize by width and
 * height deltas. Start records the gripper's direction and how far the press was from the dragged
 * edge. It builds a snapper from the anchor control's siblings and parent, loads a Target with
 * every selected control, and switches undo collection off. Each mouse move turns the pointer into
 * new selection bounds, optionally snapped, aspect-locked with Shift and clamped to the page.
 * Target then scales every control from its original position into those bounds. Stop either
 * reverts to the original positions or, if undo was being collected, records one grouped resize.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Jalvador.HMIComponents.Properties;

using Drawing = System.Drawing;

namespace Jalvador.HMIComponents.Editor
{
   internal class Mode_Resize: ModeAnchor, IMode
   {
      /// <summary>
      /// The distance between the press point and the dragged edge, subtracted from every mouse
      /// position so the edge does not jump.
      /// </summary>
      Drawing.Point _gripOffset;
      Direction _direction;
      /// <summary>
      /// The editor's undo-collection flag before the drag, restored when Stop finishes.
      /// </summary>
      bool _wasCollectingUndo;
      Target _target;
      PosSnapper _snapper;
      bool _inStop;

      public Mode_Resize(HMIEditor editor)
         : base(editor)
      {
         _target = new Target();
      }
      protected override void OnLostMouseCapture(MouseEventArgs e)
      {
         base.OnLostMouseCapture(e);
         Stop(true);
      }
      protected override void OnMouseMove(MouseEventArgs args)
      {
         // Without capture nothing is resized, but the view is still refreshed.
         if (IsMouseCaptured)
         {
            Drawing.Point mouse = UIElements.ToDr(args.GetPosition(_canvas));
            // After this subtraction, mouse is the intended position of the dragged edge or
            // corner.
            mouse.X -= _gripOffset.X;
            mouse.Y -= _gripOffset.Y;

            Direction newDirection;

            if (_editor.UseGrid)
            {
               _editor.SnapToGrid(ref mouse);
            }
            else if (Mode_Move.GetSnapToObjectEnabled(_editor))
            {
               PosSnapper.Side effSide = PosSnapper.Side.Any;

               // Side flags for an axis that is not being dragged are toggled out of Any, so
               // snapping cannot move the pointer along that axis.
               if ((_direction & (Direction.North | Direction.South)) == 0)
               {
                  effSide ^= PosSnapper.Side.Horizontal;
               }
               if ((_direction & (Direction.East | Direction.West)) == 0)
               {
                  effSide ^= PosSnapper.Side.Vertical;
               }

               _snapper.SnapRect(ref mouse, Drawing.Size.Empty, PosSnapper.RectAnchor.Point, effSide, 0
               );
            }

            // Despite the variable's name, Shift is what locks the aspect ratio.
            bool ckCtrl = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
            newDirection = _direction;
            if (ckCtrl)
            {
               // Only runs when the initial bounds have positive size, which keeps the ratio
               // divisions below from dividing by zero.
               if (_target.InitialBounds.Height > 0 && _target.InitialBounds.Width > 0)
               {
                  // Chooses which coordinate is derived from the other. For example, initial
                  // bounds of 200 by 100 derive Y from X.
                  bool bHeight = _target.InitialBounds.Height < _target.InitialBounds.Width;

                  Point ctrlAnchor = new Point(_target.InitialBounds.X, _target.InitialBounds.Y);
                  double ctrlWidth = _target.InitialBounds.Width;
                  double ctrlHeight = _target.InitialBounds.Height;

                  // The fixed corner moves to the opposite edge and the matching size is negated.
                  // The ratio formula then works for north and west drags too.
                  if (_direction.HasFlag(Direction.North))
                  {
                     ctrlHeight = -ctrlHeight;
                     ctrlAnchor.Y = _target.InitialBounds.Bottom;
                  }
                  if (_direction.HasFlag(Direction.West))
                  {
                     ctrlWidth = -ctrlWidth;
                     ctrlAnchor.X = _target.InitialBounds.Right;
                  }
                  // A pure north or south drag gets East added, and X is derived from Y. For
                  // example, bounds (0,0,200,100) dragged north to Y -50 give X =
                  // (-50-100)*200/(-100)+0 = 300, so the result is 300 by 150.
                  if( !_direction.HasFlag(Direction.East) && !_direction.HasFlag(Direction.West))
                  {
                     newDirection |= Direction.East;
                     bHeight = false;
                  }
                  // A pure east or west drag gets South added, and Y is derived from X. For
                  // example, bounds (0,0,200,100) dragged to X 300 give Y = 300*100/200 = 150.
                  if( !_direction.HasFlag(Direction.South) && !_direction.HasFlag(Direction.North))
                  {
                     newDirection |= Direction.South;
                     bHeight = true;
                  }
                  if (bHeight)
                  {
                     mouse.Y = (int)(((mouse.X - ctrlAnchor.X) * ctrlHeight / ctrlWidth) + ctrlAnchor.Y);
                  }
                  else
                  {
                     mouse.X = (int)(((mouse.Y - ctrlAnchor.Y) * ctrlWidth / ctrlHeight) + ctrlAnchor.X);
                  }
               }
            }

            // Starts from the current selection bounds and moves only the edges in newDirection.
            // For example, (10,10,100,50) dragged north to Y 0 becomes (10,0,100,60).
            Drawing.Rectangle bnd = _selection.Bounds;
            if ((newDirection & Direction.North) != 0)
            {
               bnd.Height += bnd.Y - mouse.Y;
               bnd.Y = mouse.Y;
            }
            if ((newDirection & Direction.South) != 0)
            {
               bnd.Height += mouse.Y - bnd.Bottom;
            }

            if ((newDirection & Direction.East) != 0)
            {
               bnd.Width += mouse.X - bnd.Right;
            }

            if ((newDirection & Direction.West) != 0)
            {
               bnd.Width += bnd.X - mouse.X;
               bnd.X = mouse.X;
            }

            Drawing.Rectangle containerBounds = _editor.PageHost.ContentBounds;
            Drawing.Rectangle containerExtBnd = containerBounds;
            containerExtBnd.Inflate(
               (int)SystemParameters.MinimumHorizontalDragDistance,
               (int)SystemParameters.MinimumHorizontalDragDistance);
            // Clamping applies only while both the pointer and the current selection lie within
            // the page's content bounds, grown by the system drag distance. Outside that area the
            // bounds pass through unclamped.
            if (containerExtBnd.Contains(mouse) && containerExtBnd.Contains(_selection.Bounds))
            {
               if (bnd.X < 0)
               {
                  bnd.Width += bnd.X;
                  bnd.X = 0;
               }

               if (bnd.Y < 0)
               {
                  bnd.Height += bnd.Y;
                  bnd.Y = 0;
               }

               // The minimum size of 1 is applied before cropping. Cropping to the bottom or right
               // can push a size to zero or below again, which the check below catches.
               if (bnd.Width < 1)
                  bnd.Width = 1;
               if (bnd.Height < 1)
                  bnd.Height = 1;

               if (bnd.Bottom > containerBounds.Bottom)
                  bnd.Height -= bnd.Bottom - containerBounds.Bottom;
               if (bnd.Right > containerBounds.Right)
                  bnd.Width -= bnd.Right - containerBounds.Right;
            }

            if( bnd.Width <= 0 || bnd.Height <= 0)
            {
               // Leaves without resizing and also without UpdateView.
               return;
            }
            // ResizeTo runs only when the bounds actually change.
            if (!_selection.Bounds.Equals(bnd))
            {
               _target.ResizeTo(bnd);
            }
         }
         UpdateView();
      }
      protected override void OnMouseUp(MouseButtonEventArgs args)
      {
         Stop(false);
      }
      protected override void OnRender(DrawingContext dc)
      {
         Drawing.Rectangle rect = _selection.Bounds;
         if (Mode_Move.GetSnapToObjectEnabled(_editor))
         {
            _snapper.DoRender(dc, rect);
         }
      }
      public IMode Start(Gripper gripper, Drawing.Point gripperDragPos)
      {
         if (gripper != null)
         {
            InitSnapper();
            _target.Init(_editor.Selection);
            _wasCollectingUndo = _editor.IsCollectingUndo;
            _editor.IsCollectingUndo = false;

            // Passes the base class a predicate that is true for the page host and for every host
            // outside the selection.
            Start((ch) =>
            {
               return
                  ch == _editor.PageHost ||
                  !_selection.SelectedControls.Contains(ch);
            });

            _direction = gripper.Direction;

            // Only the axes being dragged get an offset. For example, an east grip pressed at X
            // 205 when the right edge is 200 gives an offset of 5.
            _gripOffset.X = _gripOffset.Y = 0;
            Drawing.Rectangle bnd = _selection.Bounds;
            Drawing.Point dragPos = gripperDragPos;
            if ((_direction & Direction.North) != 0)
            {
               _gripOffset.Y = dragPos.Y - bnd.Top;
            }
            if ((_direction & Direction.South) != 0)
            {
               _gripOffset.Y = dragPos.Y - bnd.Bottom;
            }
            if ((_direction & Direction.East) != 0)
            {
               _gripOffset.X = dragPos.X - bnd.Right;
            }
            if ((_direction & Direction.West) != 0)
            {
               _gripOffset.X = dragPos.X - bnd.Left;
            }

            CaptureMouse();
            Cursor = gripper.Cursor;

            return this;
         }
         // A null gripper starts nothing and returns null.
         return null;
      }

      void InitSnapper()
      {
         // Registers only visible, unselected hosts that share the anchor control's parent, plus
         // the parent's own bounds. Every entry uses the parent's hash as its id.
         _snapper = _editor.InitSnapper();
         ControlHost anchor = _selection.AnchorControl;
         foreach (ControlHost ch in _editor.Hosts)
         {
            if (!_editor.Selection.Contains(ch) && ch.Parent == anchor.Parent && ch.GetTreeVisibleInEditor())
            {
               _snapper.AddRect(_editor.GetBounds(ch),
                  6,
                  true,
                  false,
                  ch.Parent.GetHashCode());
            }
         }
         _snapper.AddRect(
            _editor.GetBounds(anchor.Parent),
            6,
            true,
            false,
            anchor.Parent.GetHashCode());
      }
      public override void Stop(bool cancel)
      {
         if (_inStop)
         {
            return;
         }
         try
         {
            _inStop = true;
            if (!IsEnded)
            {
               // The base Stop and the capture release run before the Target is touched. The
               // _inStop guard absorbs the Stop(true) that the capture loss triggers.
               base.Stop(cancel);
               ReleaseMouseCapture();
               if (cancel)
               {
                  // Cancel puts every control back at its original position.
                  _target.Revert();
               }
               else if (_wasCollectingUndo)
               {
                  // GenerateUndo turns collection back on itself and records one Resize group.
                  // When undo was off before, nothing is recorded.
                  _target.GenerateUndo();
               }

               // Reset detaches the Target from the selection and keeps its manipulator list for
               // the next drag.
               _target.Reset();

               _editor.InvalidateEditorMargin();
            }
         }
         finally
         {
            _inStop = false;
            // The undo flag is restored in every case, including when Revert or GenerateUndo
            // throws.
            _editor.IsCollectingUndo = _wasCollectingUndo;
         }
      }
      #region Static resize
      static Target GetTmpTarget()
      {
         // Hands out the single cached Target and empties the cache while it is in use. If the
         // cache is empty, a new Target is created.
         Target result = null;
         if (s_quickTarget == null)
         {
            result = new Target();
         }
         else
         {
            result = s_quickTarget;
            s_quickTarget = null;
         }

         return result;
      }
      static void ReleaseTmpTarget(Target target)
      {
         // Caches the Target and detaches it from its selection.
         s_quickTarget = target;
         target.Reset();
      }
      public static bool ModelessResize(HMIEditor context, int deltaW, int deltaH)
      {
         // Zero deltas or an empty selection do nothing and return false.
         if ((deltaH == 0 && deltaW == 0) || context.Selection.IsEmpty)
         {
            return false;
         }

         bool collecting = context.IsCollectingUndo;
         Target target = GetTmpTarget();
         target.Init(context.Selection);
         try
         {
            // Collection is off while Inflate applies the change, so only the grouped undo below
            // is recorded, and only after a successful resize.
            context.IsCollectingUndo = false;

            bool ret = target.Inflate(deltaW, deltaH);

            if (ret && collecting)
            {
               context.IsCollectingUndo = true;
               target.GenerateUndo();
            }

            // The Target goes back to the cache only on this path. If Inflate throws, the next
            // call creates a new one.
            ReleaseTmpTarget(target);
            return ret;
         }
         finally
         {
            context.IsCollectingUndo = collecting;
         }
      }
      class Target
      {
         #region Method
         public Target()
         {
         }
         public void Init(EditorSelection selection)
         {
            // A null selection throws before any state changes.
            _selection = selection ?? throw new ArgumentNullException("selection");

            int cnt = _selection.ControlsCount;

            if (_manipulators == null)
            {
               _manipulators = new List<ControlPosition>(cnt);
            }
            _originalBounds = _selection.Bounds;

            // Controls are ordered by ascending chain depth. Array.Sort is not stable, so the
            // order among equal depths is not fixed.
            Tuple<int, ControlHost>[] order = new Tuple<int, ControlHost>[cnt];
            int i = 0;
            foreach (ControlHost ch in _selection.SelectedControls)
            {
               order[i++] = new Tuple<int, ControlHost>(_selection.Editor.GetChainDepth(ch), ch);
            }

            Array.Sort(order, (a, b) => a.Item1.CompareTo(b.Item1));

            // Reuses the existing manipulator list by trimming surplus entries and rebuilding
            // entries in place from their predecessors, then appending any that are missing.
            if (_manipulators.Count > order.Length)
            {
               _manipulators.RemoveRange(order.Length, _manipulators.Count - order.Length);
            }

            for (i = 0; i < order.Length; i++)
            {
               if (_manipulators.Count <= i)
                  _manipulators.Add(new ControlPosition(order[i].Item2));
               else
                  _manipulators[i] = new ControlPosition(_manipulators[i], order[i].Item2);
            }
         }
         public bool Inflate(int deltaW, int deltaH)
         {
            // Deltas are applied to the bounds captured at Init, not to the current ones. Repeated
            // calls on the same Init therefore do not add up.
            Drawing.Rectangle newBounds = _originalBounds;
            newBounds.Width += deltaW;
            newBounds.Height += deltaH;
            return ResizeTo(newBounds);
         }
         public bool ResizeTo(Drawing.Rectangle newBounds)
         {
            if (_selection == null)
            {
               return false;
            }

            // Returns false when there is no selection or no manipulators.
            if (_manipulators.Count <= 0)
               return false;

            int done = 0;

            bool ok = true;

            // A new size of 0 gives a scale of 1, and an original size of 0 is treated as 1. This
            // keeps the scale finite.
            double scaleW = newBounds.Width == 0
               ? 1
               : (double)newBounds.Width / (_originalBounds.Width == 0 ? 1 : _originalBounds.Width);
            double scaleH = newBounds.Height == 0
               ? 1
               : (double)newBounds.Height / (_originalBounds.Height == 0 ? 1 : _originalBounds.Height);

            foreach (var x in _manipulators)
            {
               Drawing.Rectangle pos = x.OriginalPos;
               // Each control keeps its relative place inside the bounds, computed from its float
               // position. Float values are stored so rounding errors do not build up.
               double left = ((x.OriginalPosF.X - _originalBounds.X) * scaleW) + newBounds.X;
               double top = ((x.OriginalPosF.Y - _originalBounds.Y) * scaleH) + newBounds.Y;
               double width = (x.OriginalPosF.Width == 0 ? 1 : x.OriginalPosF.Width) * scaleW;
               double height = (x.OriginalPosF.Height == 0 ? 1 : x.OriginalPosF.Height) * scaleH;
               x.NewPosF.X = (float)left;
               x.NewPosF.Y = (float)top;
               x.NewPosF.Width = (float)width;
               x.NewPosF.Height = (float)height;

               // Values are rounded half away from zero, and the width and height come from the
               // rounded far edge minus the rounded near edge. For example, original bounds
               // (0,0,100,100) resized to 150 wide turn a control at X 10, width 33 into left 15,
               // right 64.5 → 65, so X 15 and width 50. Neighbouring controls therefore share
               // edges.
               pos.X = (int)(left < 0 ? left - 0.5 : left + 0.5);
               pos.Y = (int)(top < 0 ? top - 0.5 : top + 0.5);

               left += width;
               left += left < 0 ? -0.5 : 0.5;

               pos.Width = (int)left - pos.X;

               top += height;
               top += top < 0 ? -0.5 : 0.5;

               pos.Height = (int)top - pos.Y;

               if (pos.Width <= 0)
                  pos.Width = 1;
               if (pos.Height <= 0)
                  pos.Height = 1;

               Drawing.Size minSize = x.Host.ContentMinSize;
               // If any control would fall below its content's minimum size, the loop stops at
               // that control.
               if (pos.Width < minSize.Width || pos.Height < minSize.Height)
               {
                  ok = false;
                  break;
               }

               x.NewPos = pos;
               done++;
            }

            if (!ok)
            {
               // A failure reverts every manipulator, including those not yet reached, and applies
               // nothing.
               foreach (var x in _manipulators)
               {
                  x.Revert();
               }
            }
            else
            {
               // All new positions are applied to the selection in one call.
               _selection.ApplyPositionChange(_manipulators);
            }

            return ok;
         }
         public void Revert()
         {
            // After Reset, Revert does nothing.
            if (_selection != null)
            {
               foreach (var x in _manipulators)
               {
                  x.Revert();
               }
               _selection.ApplyPositionChange(_manipulators);
            }
         }
         public void Reset()
         {
            _selection = null;
         }
         public void GenerateUndo()
         {
            // Produces one Resize undo group, skipping manipulators that return no action.
            // GenerateUndo switches collection on and leaves restoring the previous flag to its
            // callers.
            if (_selection != null && _manipulators != null)
            {
               HMIEditor editor = _selection.Editor;
               editor.IsCollectingUndo = true;
               editor.OpenUndoGroup(Localizable.StrResize);

               foreach (var x in _manipulators)
               {
                  var action = x.CreateUndoAction();
                  if (action != null)
                     editor.AddUndoAction(action);
               }

               editor.CloseUndoGroup();
            }
         }
         #endregion
         #region Properties
         /// <summary>
         /// The selection bounds captured at Init, used as the reference for scaling and aspect
         /// locking.
         /// </summary>
         public Drawing.Rectangle InitialBounds
         {
            get
            {
               return _originalBounds;
            }
         }
         #endregion
         #region Data
         /// <summary>
         /// Null after Reset, which makes ResizeTo, Revert and GenerateUndo do nothing.
         /// </summary>
         EditorSelection _selection;
         /// <summary>
         /// One entry per selected control in chain-depth order, kept across Init calls for reuse.
         /// </summary>
         public List<ControlPosition> _manipulators;
         public Drawing.Rectangle _originalBounds;
         #endregion
      }
      #endregion
      #region Data
      /// <summary>
      /// A single cached Target shared by ModelessResize calls. It is null while a call is holding
      /// it.
      /// </summary>
      static Target s_quickTarget;
      #endregion
   }
}
