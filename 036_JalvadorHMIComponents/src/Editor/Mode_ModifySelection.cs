/*
 * Implements a rubber-band drag that changes the editor selection. Start records the press point
 * and empties the list of hosts under the band. When no modifier is held, Start also clears the
 * selection. Each mouse move recomputes the band, redraws it and switches the border highlight of
 * hosts as they enter or leave it. That highlight is the working state of the drag: on commit,
 * Stop copies it into the selection; on cancel, Stop asks the selection to refresh its highlights.
 * The modifier keys are read again on every move and key event.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Media;

namespace Jalvador.HMIComponents.Editor
{
   internal class Mode_ModifySelection: ModeAnchor
   {
      public Mode_ModifySelection(HMIEditor editor)
         : base(editor)
      {
         Focusable = true;
         FocusVisualStyle = null;

         // Holds two X and two Y guideline slots, which OnRender refills with the band's edges on
         // every frame.
         _guidelines = new GuidelineSet(new double[2], new double[2]);

         // Both key events only refresh the cursor, so the add or remove icon follows the
         // modifiers even while the mouse is still. They are unsubscribed again in Dispose.
         _editor.KeyUp += Editor_OnKeyUpDown;
         _editor.KeyDown += Editor_OnKeyUpDown;
      }
      #region disposable
      protected override void Dispose(bool dispose)
      {
         base.Dispose(dispose);
      
         _editor.KeyUp -= Editor_OnKeyUpDown;
         _editor.KeyDown -= Editor_OnKeyUpDown;
      }
      #endregion
      protected override void OnLostMouseCapture(MouseEventArgs e)
      {
         base.OnLostMouseCapture(e);
         // Losing capture for any reason other than the release in Stop ends the drag as a cancel.
         Stop(true);
      }

      protected override void OnMouseMove(MouseEventArgs e)
      {
         base.OnMouseMove(e);

         // The band is normalized whichever way the mouse went. For example, start (50,40) and
         // current (20,70) give X 20, Width 30, Y 40 and Height 30.
         _endMove = e.GetPosition(_canvas);
         _rope.X = _endMove.X < _startMove.X ? _endMove.X : _startMove.X;
         _rope.Width = Math.Abs(_endMove.X - _startMove.X);
         _rope.Y = _endMove.Y < _startMove.Y ? _endMove.Y : _startMove.Y;
         _rope.Height = Math.Abs(_endMove.Y - _startMove.Y);
         UpdateView();

         // The mode is read on every move. It only affects hosts that newly enter the band; hosts
         // already highlighted keep the state they got when they entered.
         Mode mode = ModeFromKeys(Keyboard.Modifiers);
         SetCursor(mode);

         ModifyInRope(_rope, mode);
      }
      /// <summary>
      /// A host counts as inside only when its whole bounds lie within the band, because
      /// Rect.Contains is given a rectangle. The page host and hosts hidden in the editor tree are
      /// never touched.
      /// </summary>
      void ModifyInRope(Rect rope, Mode mode)
      {
         foreach (ControlHost ch in _editor.Hosts)
         {
            if (ch == _editor.PageHost || !ch.GetTreeVisibleInEditor())
               continue;

            bool inRope = rope.Contains(_editor.GetBounds(ch).ToWPF());
            bool isAdded = _inRope.Contains(ch);

            if (inRope)
            {
               if( ! isAdded)
               {
                  // A grouped host brings in its whole group. Every related host gets the same
                  // highlight and joins _inRope, so later members of that group are already seen
                  // as added.
                  if (ch.OutmostGroupId != null)
                  {
                     List<ControlHost> related = _editor.GetGroupRelated(ch);
                     foreach (ControlHost ch2 in related)
                     {
                        ch2.SetVisualEffect(ControlHost.VisualEffect.BorderHighlight, mode != Mode.Remove);
                     }
                     _inRope.AddRange(related);
                  }
                  else
                  {
                     // In remove mode the highlight is switched off, and Stop later turns that
                     // into removal from the selection.
                     ch.SetVisualEffect(ControlHost.VisualEffect.BorderHighlight, mode != Mode.Remove);
                     _inRope.Add(ch);
                  }
               }
            }
            else if(isAdded)
            {
               // On leaving the band, the highlight falls back to whether the selection holds the
               // host. In replace mode the selection was cleared in Start, so the highlight goes
               // off.
               bool visible = _selection.Contains(ch);
               
               if (ch.OutmostGroupId != null)
               {
                  List<ControlHost> related = _editor.GetGroupRelated(ch);
                  // A group stays marked while any other member is still fully inside the band.
                  // Only when none is are all members restored and dropped from the list.
                  if( ! related.Any(
                     x => x != ch && rope.Contains(_editor.GetBounds(x).ToWPF()) ) )
                  {
                     foreach(var x in related)
                     {
                        x.SetVisualEffect(ControlHost.VisualEffect.BorderHighlight, visible);
                        _inRope.Remove(x);
                     }
                  }
               }
               else
               {
                  ch.SetVisualEffect(ControlHost.VisualEffect.BorderHighlight, visible);
                  _inRope.Remove(ch);
               }
            }
         }
      }
      void SetCursor(Mode mode)
      {
         if (mode == Mode.Remove)
         {
            Cursor = HMIEditorResourceDictionary.Cursor_RopeRemove;
         }
         else if (mode == Mode.Add)
         {
            Cursor = HMIEditorResourceDictionary.Cursor_RopeAdd;
         }
         else
            Cursor = HMIEditorResourceDictionary.Cursor_Rope;
      }
      protected override void OnMouseUp(MouseButtonEventArgs e)
      {
         base.OnMouseUp(e);
         Stop(false);
      }

      void Editor_OnKeyUpDown(object obj, KeyEventArgs e)
      {
         SetCursor(ModeFromKeys(Keyboard.Modifiers));
      }

      protected override void OnRender(DrawingContext dc)
      {
         base.OnRender(dc);
         // The band is scaled into view units and drawn under the inverse scale. Guidelines half a
         // unit past each edge make the boundary pen snap to whole pixels instead of blurring.
         if (!_rope.IsEmpty)
         {
            Rect rect = _editor.ScaleTransform.TransformBounds(_rope);
            _guidelines.GuidelinesX[0] = rect.Left + 0.5;
            _guidelines.GuidelinesX[1] = rect.Right + 0.5;
            _guidelines.GuidelinesY[0] = rect.Top + 0.5;
            _guidelines.GuidelinesY[1] = rect.Bottom + 0.5;
            dc.PushTransform(_editor.ScaleInvTransform);
            dc.PushGuidelineSet(_guidelines);
            dc.DrawRectangle(null, (Pen)UIElements.PenBoundarySelection.Instance, rect);
            dc.Pop();
            dc.Pop();
         }
      }

      public IMode Start(Point mouseInContext)
      {
         Start(null);
         _startMove = mouseInContext;
         _rope.Width = _rope.Height = 0;
         CaptureMouse();
         _inRope.Clear();

         // Replace discards the old selection up front, so the result is exactly what ends up
         // highlighted.
         if( ModeFromKeys(Keyboard.Modifiers) == Mode.Replace)
            _selection.Clear();

         return this;
      }
      public override void Stop(bool cancel)
      {
         // ReleaseMouseCapture raises LostMouseCapture, whose handler calls Stop(true). This flag
         // makes that nested call return at once, so a commit is not followed by a cancel.
         if (_inStop)
         {
            return;
         }

         try
         {
            _inStop = true;

            if (!IsEnded)
            {
               base.Stop(cancel);

               if (!cancel)
               {
                  // Every host in the editor, not only those the band touched, is added to or
                  // removed from the selection according to its highlight.
                  foreach (ControlHost ch in _editor.Hosts)
                  {
                     if (ch.HasVisualEffect(ControlHost.VisualEffect.BorderHighlight))
                     {
                        _selection.Add(ch, false);
                     }
                     else
                     {
                        _selection.Remove(ch, false);
                     }
                  }
               }
               else
               {
                  _selection.UpdateHighlightedState();
               }

               ReleaseMouseCapture();
            }
         }
         finally
         {
            _inStop = false;
         }
      }
      Mode ModeFromKeys(ModifierKeys keys)
      {
         // Alt is tested first, so Alt together with Ctrl removes.
         if (keys.HasFlag(ModifierKeys.Alt))
            return Mode.Remove;
         if( keys.HasFlag(ModifierKeys.Control))
            return Mode.Add;
         return Mode.Replace;
      }
      enum Mode
      {
         Replace,
         Add,
         Remove
      }

      Point _startMove;
      Point _endMove;
      GuidelineSet _guidelines;
      Rect _rope;
      bool _inStop;

      /// <summary>
      /// Hosts currently highlighted by this drag, whole groups included. The list is cleared in
      /// Start.
      /// </summary>
      List<ControlHost> _inRope = new List<ControlHost>();
   }
}
