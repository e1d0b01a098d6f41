/*
 * Drags the selection as a bitmap preview. On release it either moves the selected controls or,
 * when Ctrl is held, places copies of them. Start builds a snapper from the visible hosts and
 * hides the selection. It also drops from the selection any control whose ancestor is selected
 * too, then renders the selection to a bitmap and records where it started and where it was
 * gripped. Mouse moves place the preview from the grip offset and snap it to the grid or to other
 * objects. Stop uses the final offset and the container under the grip point to apply the move or
 * copy inside an undo group; Escape or lost capture cancels without moving anything.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Jalvador.HMIComponents.Editor.Undo;
using Jalvador.HMIComponents.Properties;

using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace Jalvador.HMIComponents.Editor
{
   internal class Mode_Move: ModeAnchor, IMode
   {
      /// <summary>
      /// The preview's top-left at Start. The move delta is _moveDaemonPosition minus this point.
      /// </summary>
      Point _startMove;
      RenderTargetBitmap _moveDaemon;
      Point _moveDaemonPosition;
      Size _moveDaemonSize;
      /// <summary>
      /// The press point minus the preview's top-left at Start, kept so the preview does not jump
      /// under the cursor.
      /// </summary>
      Point _gripOffset;
      GuidelineSet _guidelines;
      PosSnapper _snapper;
      /// <summary>
      /// The selection in sorted order, used as the sources when copying. It is cleared at the end
      /// of every Stop.
      /// </summary>
      List<ControlHost> _selectedControls;
      /// <summary>
      /// The selection as it was before Start pruned nested children. After a move it is put back
      /// as the selection.
      /// </summary>
      List<ControlHost> _oldSelectedControls;
      bool _inStop;

      public Mode_Move(HMIEditor editor) 
         : base(editor)
      {
         Focusable = true;
         FocusVisualStyle = null;

         _guidelines = new GuidelineSet(new double[2], new double[2]);

         _editor.KeyUp += Editor_OnKeyUp;
         _editor.KeyDown += Editor_OnKeyDown;
      }

      #region disposable
      protected override void Dispose(bool dispose)
      {
         base.Dispose(dispose);
      
         _editor.KeyUp -= Editor_OnKeyUp;
         _editor.KeyDown -= Editor_OnKeyDown;
      }
      #endregion
      protected override void OnLostMouseCapture(MouseEventArgs e)
      {
         base.OnLostMouseCapture(e);
         Stop(true);
      }

      void SetCursor(bool modeAdd)
      {
         Cursor = modeAdd
            ? HMIEditorResourceDictionary.Cursor_CopyObject
            : HMIEditorResourceDictionary.Cursor_DragMove;
      }

      protected override void OnMouseMove(MouseEventArgs args)
      {
         base.OnMouseMove(args);

         // The preview follows the cursor by the grip offset. For example, gripping at (120,70)
         // with the selection at (100,50) gives an offset of (20,20), so a mouse at (200,90)
         // places the preview at (180,70).
         Point pos = UIElements.ToDr(args.GetPosition(_canvas));
         _moveDaemonPosition.X = pos.X - _gripOffset.X;
         _moveDaemonPosition.Y = pos.Y - _gripOffset.Y;

         // Grid snapping takes priority. Object snapping applies only without the grid, and only
         // when GetSnapToObjectEnabled allows it.
         if (_editor.UseGrid)
         {
            _editor.SnapToGrid(ref _moveDaemonPosition);
         }
         else if(GetSnapToObjectEnabled(_editor))
         {
            for (ControlHost rcTarget = TraversePointHit(_editor.PageHost, pos, _selection, _editor);
               rcTarget != null && rcTarget != _editor.PageHost; rcTarget = rcTarget.Parent)
            {
               if (rcTarget.IsContainer)
               {
                  break;
               }
            }
            // Snaps a rectangle of the selection's size by its sides and centre against the
            // snapper's rectangles. It passes a land-zone id taken from the raw mouse point.
            _snapper.SnapRect(
               ref _moveDaemonPosition, _selection.Bounds.Size, 
               PosSnapper.RectAnchor.SidesAndCenter, PosSnapper.Side.Any,
               GetLandZoneID(pos, _editor, _selection));
         }

         // Reports the snapped top-left of the preview, not the raw mouse position.
         _editor.FireMousePosChanged(_moveDaemonPosition.X, _moveDaemonPosition.Y);
         UpdateView();

         SetCursor( Keyboard.Modifiers.HasFlag(ModifierKeys.Control));
      }
      protected override void OnMouseUp(MouseButtonEventArgs args)
      {
         Stop(false);
      }

      protected override void OnRender(DrawingContext dc)
      {
         if(_moveDaemon != null)
         {
            // Draws the bitmap at its pixel size at the preview position. It then draws a
            // selection-sized outline with the same half-unit guidelines under the inverse scale,
            // so the outline stays crisp at any zoom.
            dc.DrawImage(_moveDaemon, 
               new Rect(_moveDaemonPosition.X, _moveDaemonPosition.Y, 
                  _moveDaemon.PixelWidth, _moveDaemon.PixelHeight));
            Rectangle con = new Rectangle(_moveDaemonPosition, _moveDaemonSize);
            Rect rect = _editor.ScaleTransform.TransformBounds(con.ToWPF());
            _guidelines.GuidelinesX[0] = rect.Left + 0.5;
            _guidelines.GuidelinesX[1] = rect.Right + 0.5;
            _guidelines.GuidelinesY[0] = rect.Top + 0.5;
            _guidelines.GuidelinesY[1] = rect.Bottom + 0.5;
            dc.PushTransform(_editor.ScaleInvTransform);
            dc.PushGuidelineSet(_guidelines);
            dc.DrawRectangle(null, (System.Windows.Media.Pen)UIElements.PenBoundarySelection.Instance, rect);
            dc.Pop();
            dc.Pop();

            // Snap guides are drawn only while object snapping is enabled at render time, so
            // toggling Alt shows or hides them.
            if (GetSnapToObjectEnabled(_editor))
            {
               _snapper.DoRender(dc, con);
            }
         }
      }

      void Editor_OnKeyDown(object obj, System.Windows.Input.KeyEventArgs e)
      {
         if (e.Key == Key.Escape)
         {
            // Escape cancels the drag; the cursor is still refreshed afterwards.
            Stop(true);
         }
         SetCursor(Keyboard.Modifiers.HasFlag(ModifierKeys.Control));
      }

      void Editor_OnKeyUp(object obj, KeyEventArgs e)
      {
         SetCursor(Keyboard.Modifiers.HasFlag(ModifierKeys.Control));
      }
      void KeyUpHandler(object sender, KeyEventArgs e)
      {
         SetCursor(Keyboard.Modifiers.HasFlag(ModifierKeys.Control));
      }

      public IMode Start(ControlHost gripped, Point mouseInContext)
      {
         InitSnapper();
         // Copied to a list before the selection is modified below.
         _oldSelectedControls = _selection.SelectedControls.ToList();
         // The selection is hidden during the drag and shown again in Stop for both commit and
         // cancel.
         _selection.Visible = false;
         // Removes each control that has a selected ancestor; the walk stops at the page host.
         // This leaves only the topmost selected controls to be moved or copied.
         foreach (ControlHost ch in _oldSelectedControls)
         {
            bool parentSelected = false;
            for (ControlHost ch2 = ch.Parent; ch2 != null && ch2 != _editor.PageHost; ch2 = ch2.Parent)
            {
               if (_oldSelectedControls.Contains(ch2))
               {
                  parentSelected = true;
                  break;
               }
            }
            if (parentSelected)
               _selection.Remove(ch, false);
         }

         _selection.DrawToBitmap(ref _moveDaemon, 0.5);
         _moveDaemonPosition = _selection.Bounds.Location;
         _moveDaemonSize = _selection.Bounds.Size;

         // The grip offset is fixed for the whole drag. _startMove remembers the unsnapped start,
         // so a drag that ends where it began counts as no move.
         _gripOffset.X = mouseInContext.X - _moveDaemonPosition.X;
         _gripOffset.Y = mouseInContext.Y - _moveDaemonPosition.Y;
         _startMove = _moveDaemonPosition;

         // Fills the reusable _selectedControls list, which the copy branch in Stop iterates over.
         _selection.GetSortedSelection(ref _selectedControls);

         Start(null);
         CaptureMouse();

         return this;
      }

      void InitSnapper()
      {
         // Registers every host visible in the editor. Selected hosts get weight 1 and flags
         // inverted from those of other hosts. The last argument is the host's own hash when it is
         // a container, otherwise its parent's.
         _snapper = _editor.InitSnapper();
         foreach(ControlHost ch in _editor.Hosts)
         {
            if (ch.GetTreeVisibleInEditor())
            {
               bool reaSelected = _selection.Contains(ch);
               _snapper.AddRect(_editor.GetBounds(ch),
                  reaSelected ? 1 : 6,
                  !reaSelected,
                  reaSelected,
                  (ch.IsContainer ? ch : ch.Parent).GetHashCode());
            }
         }
      }
      #region Helpers
      public static bool GetSnapToObjectEnabled(HMIEditor context)
      {
         // Grid mode always disables object snapping. Holding exactly Alt inverts UseObjectSnap,
         // so with UseObjectSnap true, Alt alone gives false. Alt with Shift fails the equality
         // test and gives true.
         var styleXorShift = Keyboard.Modifiers == ModifierKeys.Alt;
         return context.UseGrid ? false : (styleXorShift ? !context.UseObjectSnap : context.UseObjectSnap);
      }
      #endregion
      #region Stop
      public override void Stop(bool cancel)
      {
         if (_inStop)
         {
            return;
         }

         bool undoGroupOpened = false;
         bool collectUndo = _editor.IsCollectingUndo;

         try
         {
            _inStop = true;
            if (!IsEnded)
            {
               if (!cancel)
               {
                  // The grip point after snapping: the preview position plus the grip offset.
                  Point anchor = new Point(
                     _moveDaemonPosition.X + _gripOffset.X,
                     _moveDaemonPosition.Y + _gripOffset.Y);

                  // Selected controls are excluded from the search, so a dragged container cannot
                  // become its own target.
                  ControlHost target =
                     _editor.GetContainerAt(anchor.X, anchor.Y, _selection.SelectedControls);

                  List<ControlHost> copies = null;
                  
                  try
                  {
                     // Target layout is suspended during the changes and resumed in the finally
                     // block, even if a move or copy throws.
                     if(target != null)
                     {
                        target.ContentSuspendLayout();
                     }

                     // Ctrl is read at release time. Releasing with Ctrl held copies, even when
                     // the preview never moved.
                     if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                     {
                        // Moves only when the preview offset is non-zero, and opens the Move undo
                        // group only then.
                        if (_moveDaemonPosition.X != _startMove.X || _moveDaemonPosition.Y != _startMove.Y)
                        {
                           undoGroupOpened = _editor.OpenUndoGroup(Localizable.StrMove);

                           _selection.MoveSelected(
                              _moveDaemonPosition.X - _startMove.X,
                              _moveDaemonPosition.Y - _startMove.Y, target, false);
                        }
                        // Restores the full pre-drag selection, including the nested children
                        // pruned in Start.
                        _selection.Replace(_oldSelectedControls, true);
                     }
                     else
                     {
                        undoGroupOpened = _editor.OpenUndoGroup(Localizable.StrCopy);

                        // Undo collection is switched off while the clones are created, named and
                        // placed. When collection was on before, one UndoCreateControl per
                        // top-level copy is added afterwards instead.
                        _editor.IsCollectingUndo = false;

                        copies = new List<ControlHost>();
                        foreach( var x in _selectedControls )
                        {
                           ControlHost c = x.Clone();
                           if (c != null)
                           {
                              // Each copy and, through the callback, each of its cloned children
                              // gets a freshly generated name for its content type.
                              c.ContentName = _editor.GenerateNextControlName(x.Content.GetType());
                              copies.Add(c);
                              HMIEditor.AddControlHost(c, target, true);
                              // Each copy is shifted by the preview's delta. For example, start
                              // (100,50) and final (130,45) give (30,-5), so a source at (110,60)
                              // yields a copy at (140,55).
                              Point loc = _editor.GetLocation(x);
                              Point newLoc = new Point(
                                 loc.X + _moveDaemonPosition.X - _startMove.X,
                                 loc.Y + _moveDaemonPosition.Y - _startMove.Y);
                              _editor.SetLocation(c, newLoc);
                              c.CloneChildrenFrom(x, child =>
                              {
                                 child.SetContentName(_editor.GenerateNextControlName(child.Content.GetType()));
                              });
                           }
                        }

                        // Groups among the copies are resolved before the copies replace the
                        // selection.
                        _editor.PageHost.ResolveGroups(copies);
                        
                        _selection.Replace(copies, true);

                        if (collectUndo)
                        {
                           _editor.IsCollectingUndo = true;
                           foreach (var x in copies)
                           {
                              _editor.AddUndoAction(
                                 new Jalvador.HMIComponents.Editor.Undo.UndoCreateControl(x, _editor));
                           }
                        }
                     }
                  }
                  finally
                  {
                     if(target != null)
                     {
                        target.ContentResumeLayout(true);
                     }
                  }
               }

               _selection.Visible = true;
               base.Stop(cancel);
               ReleaseMouseCapture();
               _editor.InvalidateEditorMargin();
            }
         }
         finally
         {
            _inStop = false;
            // The undo group is closed and the collecting flag restored even when the move or copy
            // throws.
            if (undoGroupOpened)
               _editor.CloseUndoGroup();
            _editor.IsCollectingUndo = collectUndo;
            _selectedControls?.Clear();
         }
         // This line is reached only when no exception escapes the try block.
         _snapper = null;
      }
      #endregion
   }
}
