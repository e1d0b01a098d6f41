/*
 * Draws WPF elements as annotations over an AvalonEdit text view, each tied to a document position
 * by a TextAnchor so it follows edits. AddAnnotation wraps the element in a Child, keeps it in a
 * list sorted by anchor line, adds it as a visual child and measures it. ArrangeOverride then
 * walks that list alongside the view's visual lines and places each element at its anchor's
 * column, parking the rest off-screen at (-10000, -10000). Weak listeners on scrolling,
 * visual-line changes, the caret, focus loss and mouse-down re-arrange the layer or remove
 * children according to their behaviour flags. A tooltip generator can bring hidden children back
 * when the mouse rests on their text, and an optional centered message covers the whole layer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;
using ICSharpCode.AvalonEdit.Utils;

//---------------------------------------------------------------------------

namespace Jalvador.SharedLibrary.TextEditing
{
  public sealed class AnnotationLayer : FrameworkElement, IWeakEventListener, IDisposable
  {
    #region Data members

    /// <summary>
    /// Bit flags that combine with |; each extension method tests one bit by masking, and
    /// SummarizeBehaviour ORs every child's flags together.
    /// </summary>
    [Flags]
    public enum AnnotationBehaviour
    {
      Default = 0,
      HideOnCaretChange = 0x01,
      HideOnLostFocus = 0x02,
      ReviveOnTooltipEvent = 0x04,
      HideButDontRemove = 0x08,
      AutoYPosition = 0x10,
      AutoXPosition = 0x20,
      HideOnClick = 0x40,
      // the editor preview's error tip: shown, with its tip on hover, stacked with the others
      Visible = 0x80,           // this build's own value
      ShowTipOnHover = 0x100,   // this build's own value
      Stack = 0x200,            // this build's own value
      /// <summary>
      /// The IEC plug-in's ST editor names (this build's own bits): the annotation stays until
      /// the mouse has been over it, and its text is highlighted while shown.
      /// </summary>
      ShowUntilAnnotationMouseOver = 0x400,
      HighlightShow = 0x800,
    }

    /// <summary>
    /// One annotation: its anchor, element and flags, the tick count when it was last added, and
    /// the minimum milliseconds it must stay before RemoveChild will take it out.
    /// </summary>
    private class Child
    {
      public TextAnchor _textAnchor;
      public FrameworkElement _visual;
      public AnnotationBehaviour _behaviour;
      public int _minLifeTimeMilliseconds;
      /// <summary>
      /// Number of columns after the anchor column that still revive the annotation on a tooltip
      /// event; 0 means there is no right bound.
      /// </summary>
      public int _length;
      public int _showMoment;

      [ContractVerification(false)]
      public Child(
        TextAnchor textAnchor,
        int length,
        FrameworkElement visual,
        AnnotationBehaviour behaviour,
        int minLifeTimeMilliseconds)
      {
        this._textAnchor              = textAnchor;
        this._length                  = length;
        this._visual                  = visual;
        this._behaviour               = behaviour;
        this._minLifeTimeMilliseconds = minLifeTimeMilliseconds;
      }
    }

    /// <summary>
    /// Kept sorted by anchor line by AddChild, which ArrangeOverride relies on; list indexes are
    /// also the visual child indexes.
    /// </summary>
    private readonly List<Child> _children = new List<Child>();
    private readonly ICSharpCode.AvalonEdit.Editing.TextArea _textArea;
    private readonly ICSharpCode.AvalonEdit.Rendering.TextView _textView;
    private TooltipEventGenerator _tooltipEvent;
    /// <summary>
    /// Optional element arranged over the full layer size; it is the last visual child, after all
    /// annotations.
    /// </summary>
    private FrameworkElement _centeredMessage;
    /// <summary>
    /// OR of every child's flags, recomputed on each add and remove; it decides whether the tooltip
    /// generator is enabled.
    /// </summary>
    private AnnotationBehaviour _summarizedBehaviour;

    #endregion Data members

    #region Constructors

    [ContractVerification(false)]
    public AnnotationLayer(ICSharpCode.AvalonEdit.Editing.TextArea textArea)
    {
      this._textView = textArea.TextView;

      this.Focusable       = true;
      this.IsHitTestVisible = true;

      this._textArea = textArea;

      // Scrolling and visual-line rebuilds move text on screen, so both lead to a re-arrange in
      // ReceiveWeakEvent; these listeners are detached again in Dispose.
      WeakEventManagerBase<TextViewWeakEventManager.VisualLinesChanged, ICSharpCode.AvalonEdit.Rendering.TextView>
        .AddListener(this._textView, this);

      WeakEventManagerBase<TextViewWeakEventManager.ScrollOffsetChanged, ICSharpCode.AvalonEdit.Rendering.TextView>
        .AddListener(this._textView, this);

      this.QueryCursor += this.QueryCursorEventHandler;

      // Its IsEnabled is switched on only while some child has ReviveOnTooltipEvent.
      this._tooltipEvent         = new TooltipEventGenerator(this._textView);
      this._tooltipEvent.ToolTipOpen += this.GeneratedTooltipOpenHandler;

      // Caret moves drive the HideOnCaretChange removals.
      WeakEventManagerT<EditorWeakEventManager.PositionChanged, Caret>.AddListener(this._textArea.Caret, this);
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Dispatches the weak events by manager type and returns false for any type it does not
    /// handle.
    /// </summary>
    bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
    {
      if(managerType == typeof (TextViewWeakEventManager.VisualLinesChanged) ||
         managerType == typeof (TextViewWeakEventManager.ScrollOffsetChanged))
      {
        this.InvalidateVisual();
        return true;
      }

      if(managerType == typeof (EditorWeakEventManager.PositionChanged))
      {
        // A successful RemoveChild shrinks the list, so i steps back to avoid skipping the element
        // that moved into this slot; refused removals keep their position.
        for(var i = 0; i < this._children.Count; i++)
        {
          if(this._children[i]._behaviour.IsHideOnCaretChange())
            if(this.RemoveChild(this._children[i]))
              i--;
        }

        return true;
      }

      if(managerType == typeof (EditorWeakEventManager.LostFocus))
      {
        // For focus and mouse events the sender is the annotation element itself, matched by
        // reference.
        var fe = sender as FrameworkElement;
        var   c = this.FindChild(fe);
        if(c != null && c._behaviour.IsHideOnLostFocus())
          this.RemoveChild(c);

        return true;
      }

      if(managerType == typeof (EditorWeakEventManager.PreviewMouseDown))
      {
        var fe = sender as FrameworkElement;
        var   c = this.FindChild(fe);
        if(c != null && c._behaviour.IsHideOnClick())
          this.RemoveChild(c);

        return true;
      }

      return false;
    }

    /// <summary>
    /// Merges two ordered sequences: visual lines in document order and children sorted by anchor
    /// line. A child before the current visual line, or with a deleted anchor, is parked
    /// off-screen; a visual line before the child's line is skipped. Only a visual line's first
    /// document line is compared, so a child on a line folded into a visual line is parked too.
    /// </summary>
    protected override Size ArrangeOverride(Size arrangeSize)
    {
      // Visual lines are rebuilt first if stale, since they are read below.
      if(!this._textView.VisualLinesValid)
        this._textView.EnsureVisualLines();

      var visualLines = this._textView.VisualLines.GetEnumerator();
      var visuals     = this._children.GetEnumerator();

      if(this._centeredMessage != null)
        this._centeredMessage.Arrange(new Rect(arrangeSize));

      // With no visible line or no child there is nothing more to place.
      if(!visualLines.MoveNext() || !visuals.MoveNext())
        return arrangeSize;

      while(true)
      {
        //visible first line
        if(visuals.Current._textAnchor.IsDeleted ||
           visualLines.Current.FirstDocumentLine.LineNumber > visuals.Current._textAnchor.Line)
        {
          visuals.Current._visual.Arrange(
            new Rect(new Point(-10000, -10000), visuals.Current._visual.DesiredSize));
          if(!visuals.MoveNext())
            break;
          continue;
        }

        if(visualLines.Current.FirstDocumentLine.LineNumber < visuals.Current._textAnchor.Line)
        {
          if(!visualLines.MoveNext())
            break;
          continue;
        }

        //text at first line visible
        var verticalAlignment   = visuals.Current._visual.VerticalAlignment;
        var horizontalAlignment = visuals.Current._visual.HorizontalAlignment;
        Rect childRect;
        if(visuals.Current._behaviour.IsAutoYPosition())
        {
          // Anchor columns are 1-based and visual columns 0-based; a column up to VisualLength,
          // just after the last character, is accepted, anything else gets an empty rect at the
          // origin.
          var posInLine = visuals.Current._textAnchor.Column - 1;
          if(posInLine >= 0 && posInLine <= visualLines.Current.VisualLength)
          {
            var visualPos = visualLines.Current.GetVisualPosition(
              visuals.Current._textAnchor.Column - 1,
              VisualYPosition.LineBottom);

            // Visual positions are in document coordinates; subtracting the scroll offsets makes
            // them relative to the viewport.
            visualPos.Y -= this._textView.VerticalOffset;
            visualPos.X -= this._textView.HorizontalOffset;
            childRect    = new Rect(visualPos, visuals.Current._visual.DesiredSize);
            // Flips the element above the line when it would overrun the bottom. Example: line top
            // 284, bottom 300, element height 40, layer height 320: 340 > 320, so the offset is
            // 284 - 300 - 40 = -56 and the element spans 244 to 284.
            if(childRect.Bottom > arrangeSize.Height)
            {
              var topPos = visualLines.Current.GetVisualPosition(
                visuals.Current._textAnchor.Column - 1,
                VisualYPosition.LineTop);

              topPos.Y -= this._textView.VerticalOffset;
              childRect.Offset(0, topPos.Y - visualPos.Y - visuals.Current._visual.DesiredSize.Height);
              // The reported vertical alignment becomes Top to match the flipped position.
              verticalAlignment = VerticalAlignment.Top;
            }
          }
          else
            childRect = new Rect(0, 0, 0, 0);
        }
        else
        {
          var posInLine = visuals.Current._textAnchor.Column - 1;
          if(posInLine >= 0 && posInLine <= visualLines.Current.VisualLength)
          {
            // Without AutoYPosition the element's own VerticalAlignment decides: Top places it
            // above the line top, anything else below the line bottom.
            var visualPos = visualLines.Current.GetVisualPosition(
              visuals.Current._textAnchor.Column - 1,
              visuals.Current._visual.VerticalAlignment == VerticalAlignment.Top
                ? VisualYPosition.LineTop
                : VisualYPosition.LineBottom);

            visualPos.Y -= this._textView.VerticalOffset;
            visualPos.X -= this._textView.HorizontalOffset;
            childRect    = new Rect(visualPos, visuals.Current._visual.DesiredSize);
            if(verticalAlignment == VerticalAlignment.Top)
              childRect.Offset(0, -visuals.Current._visual.DesiredSize.Height);
          }
          else
            childRect = new Rect(0, 0, 0, 0);
        }

        // Right alignment puts the element's right edge on the anchor point.
        if(horizontalAlignment == HorizontalAlignment.Right)
          childRect.Offset(-visuals.Current._visual.DesiredSize.Width, 0);

        // Runs after the Right shift, so the overflow checks see the final rectangle.
        ExecuteAutoXYPosition(arrangeSize, ref childRect, visuals, ref horizontalAlignment, ref verticalAlignment);

        // Elements implementing IAnnotationRuntimePosition learn the alignments actually used.
        var  line = visuals.Current._visual as IAnnotationRuntimePosition;
        line?.LineAlignmentNotification(horizontalAlignment, verticalAlignment);

        visuals.Current._visual.Arrange(childRect);

        // Several children may share a line, so the same visual line is kept while the next child
        // is on it.
        if(!visuals.MoveNext())
          break;

        if(!visuals.Current._textAnchor.IsDeleted &&
           visualLines.Current.FirstDocumentLine.LineNumber == visuals.Current._textAnchor.Line)
          continue;

        if(!visualLines.MoveNext())
          break;
      }

      // Children left when either sequence ends are parked off-screen; once the child list is
      // exhausted, Current is null, hence the check.
      do
      {
        // hide annotations beyond last line
        if(visuals.Current != null)
          visuals.Current._visual.Arrange(
            new Rect(new Point(-10000, -10000), visuals.Current._visual.DesiredSize));
      } while(visuals.MoveNext());

      return arrangeSize;
    }

    /// <summary>
    /// Only with AutoXPosition: a left-aligned rect past the right edge flips to right alignment by
    /// shifting left by its width, and a right-aligned rect past the left edge flips back. Example:
    /// layer width 800, rect 700 to 900 becomes 500 to 700. Both checks run in order, so a rect too
    /// wide for either side flips twice and ends left-aligned.
    /// </summary>
    private static void ExecuteAutoXYPosition(
      Size arrangeSize,
      ref Rect childRect,
      List<Child>.Enumerator visuals,
      ref HorizontalAlignment horizontalAlignment,
      ref VerticalAlignment verticalAlignment)
    {
      if(!visuals.Current._behaviour.IsAutoXPosition())
        return;

      if(childRect.Right > arrangeSize.Width && horizontalAlignment == HorizontalAlignment.Left)
      {
        horizontalAlignment = HorizontalAlignment.Right;
        childRect.Offset(-visuals.Current._visual.DesiredSize.Width, 0);
      }

      if(childRect.Left < 0 && horizontalAlignment == HorizontalAlignment.Right)
      {
        horizontalAlignment = HorizontalAlignment.Left;
        childRect.Offset(visuals.Current._visual.DesiredSize.Width, 0);
      }
    }

    /// <summary>
    /// The layer itself never reports a hit; WPF hit-tests its visual children separately, so only
    /// the annotations catch the mouse.
    /// </summary>
    protected override GeometryHitTestResult HitTestCore(GeometryHitTestParameters hitTestParameters)
    {
      return null;
    }

    protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
    {
      return null;
    }

    //<<< Public methods and operators
    public void AddAnnotation(
      int lineNumber,
      int columnNumber,
      FrameworkElement annotation,
      AnnotationBehaviour behaviour,
      int minLifeTimeMilliseconds = 0,
      int length = 0)
    {
      // lineNumber and columnNumber are 0-based here; adding 1 converts them for the 1-based
      // GetOffset. Example: (0, 0) gives offset 0, the document start.
      this.AddAnnotation(
        this._textArea.Document.GetOffset(lineNumber + 1, columnNumber + 1),
        annotation,
        behaviour,
        minLifeTimeMilliseconds,
        length);
    }

    public void AddAnnotation(
      int offset,
      FrameworkElement annotation,
      AnnotationBehaviour behaviour,
      int minLifeTimeMilliseconds,
      int length)
    {
      // The anchor moves with edits, so the annotation follows its text; deleting that text raises
      // AnchorDeleted.
      var ta = this._textArea.Document.CreateAnchor(offset);
      this.AddChild(ta, length, annotation, behaviour, minLifeTimeMilliseconds);
    }

    public void RemoveAnnotation(FrameworkElement annotation)
    {
      var child = this.FindChild(annotation);
      if(child != null)
      {
        // Clearing HideButDontRemove makes RemoveChild really remove the child instead of hiding
        // it; a child still within its minimum lifetime stays anyway.
        child._behaviour &= ~AnnotationBehaviour.HideButDontRemove;
        this.RemoveChild(child);
      }
    }

    public bool HasAnnotation(FrameworkElement annotation)
    {
      return this.FindChild(annotation) != null;
    }

    /// <summary>
    /// Linear search by reference; null when the element was never added or has been removed.
    /// </summary>
    private Child FindChild(FrameworkElement annotation)
    {
      for(var i = 0; i < this._children.Count; i++)
        if(this._children[i]._visual == annotation)
          return this._children[i];
      return null;
    }

    private void AddChild(
      TextAnchor ta,
      int length,
      FrameworkElement visualMessage,
      AnnotationBehaviour behaviour,
      int minLifeTimeMilliseconds)
    {
      // An existing entry for this visual is taken out of the list, then one pass finds the sorted
      // insert index. The index is the first non-deleted child on a later line, which keeps the
      // list ordered by line.
      Child oldChild = this.FindChild(visualMessage);
      var               taLineNumber = ta.Line;
      var               i            = 0;
      if(oldChild != null)
        this._children.Remove(oldChild);
      foreach(var c in this._children)
      {
        if(!c._textAnchor.IsDeleted && c._textAnchor.Line > taLineNumber)
          break;

        i++;
      }

      if(oldChild != null)
      {
        // the visualMessage is already displayed, updating behaviour (if changed)
        var removedBehaviour = (oldChild._behaviour ^ behaviour) & oldChild._behaviour;
        if(removedBehaviour != 0)
          this.UnsubscribeFromEvents(visualMessage, removedBehaviour);

        oldChild._behaviour = behaviour;
        // A re-added visual moves to the sorted position of its new anchor line. The
        // _length and _minLifeTimeMilliseconds values are not updated.
        oldChild._textAnchor = ta;
        this._children.Insert(i, oldChild);
      }
      else
      {
        // adding new annotation
        oldChild = new Child(ta, length, visualMessage, behaviour, minLifeTimeMilliseconds);
        this._children.Insert(i, oldChild);
        // Only new children get the Deleted handler and visual-child registration; a re-added
        // element is already a visual child.
        ta.Deleted += this.AnchorDeleted;
        this.AddVisualChild(visualMessage);
      }

      // Restarts the minimum lifetime on every add, re-adds included.
      oldChild._showMoment = Environment.TickCount;

      // An unbounded measure gives the natural DesiredSize that ArrangeOverride uses for
      // placement.
      visualMessage.Measure(
        new Size(double.PositiveInfinity, double.PositiveInfinity));

      this._summarizedBehaviour       = this.SummarizeBehaviour();
      this._tooltipEvent.IsEnabled    = this._summarizedBehaviour.IsReviveOnTooltipEvent();

      this.SubscribeToEvents(visualMessage, behaviour);

      // Focus is given so that a later focus loss can trigger the removal.
      if(behaviour.IsHideOnLostFocus())
        visualMessage.Focus();
    }

    /// <summary>
    /// Runs when the anchored text is deleted; the child is looked up by its anchor.
    /// </summary>
    private void AnchorDeleted(object sender, EventArgs args)
    {
      var ta = sender as TextAnchor;

      if(ta == null)
        return;

      var child = this._children.FirstOrDefault(x => Equals(x._textAnchor, ta));

      if(child == null)
        return;

      this.RemoveChild(child);
      // The handler is detached here whatever RemoveChild returned.
      child._textAnchor.Deleted -= this.AnchorDeleted;
    }

    /// <summary>
    /// Returns true only when the child was taken out. It refuses while TickCount minus _showMoment
    /// is below a positive minimum lifetime (shown at 1000 with 500 ms, a call at 1300 is refused);
    /// HideButDontRemove only hides the element, with Hidden keeping its layout space and a
    /// Collapsed element left Collapsed.
    /// </summary>
    private bool RemoveChild(Child child)
    {
      if(child._minLifeTimeMilliseconds > 0 &&
         Environment.TickCount - child._showMoment < child._minLifeTimeMilliseconds)
      {
        return false;
      }

      if(child._behaviour.IsHideButDontRemove())
      {
        if(child._visual.Visibility != Visibility.Collapsed)
          child._visual.Visibility = Visibility.Hidden;
        return false;
      }

      this._children.Remove(child);
      child._textAnchor.Deleted -= this.AnchorDeleted;
      this.RemoveVisualChild(child._visual);
      this.UnsubscribeFromEvents(child._visual, child._behaviour);
      // Flags of the removed child no longer count toward enabling the tooltip generator.
      this._summarizedBehaviour    = this.SummarizeBehaviour();
      this._tooltipEvent.IsEnabled = this._summarizedBehaviour.IsReviveOnTooltipEvent();

      return true;
    }

    private AnnotationBehaviour SummarizeBehaviour()
    {
      var b = AnnotationBehaviour.Default;
      foreach(var child in this._children)
        b |= child._behaviour;
      return b;
    }

    private void SubscribeToEvents(FrameworkElement visual, AnnotationBehaviour events)
    {
      // Removing before adding keeps a single listener per element when a child is added again.
      if(events.IsHideOnLostFocus())
      {
        WeakEventManagerT<EditorWeakEventManager.LostFocus, UIElement>.RemoveListener(visual, this);
        WeakEventManagerT<EditorWeakEventManager.LostFocus, UIElement>.AddListener(visual, this);
      }

      if(events.IsHideOnClick())
      {
        WeakEventManagerT<EditorWeakEventManager.PreviewMouseDown, UIElement>.RemoveListener(visual, this);
        WeakEventManagerT<EditorWeakEventManager.PreviewMouseDown, UIElement>.AddListener(visual, this);
      }
    }

    private void UnsubscribeFromEvents(FrameworkElement visual, AnnotationBehaviour events)
    {
      if(events.IsHideOnLostFocus())
      {
        WeakEventManagerT<EditorWeakEventManager.LostFocus, UIElement>.RemoveListener(visual, this);
      }

      if(events.IsHideOnClick())
      {
        WeakEventManagerT<EditorWeakEventManager.PreviewMouseDown, UIElement>.RemoveListener(visual, this);
      }
    }

    /// <summary>
    /// Annotations come first in list order, then the centered message if there is one.
    /// </summary>
    protected override int VisualChildrenCount => (this._children == null ? 0 : this._children.Count) +
                                                  (this._centeredMessage == null ? 0 : 1);

    protected override Visual GetVisualChild(int index)
    {
      // An index equal to the annotation count maps to the centered message.
      if(index == this._children.Count)
        return this._centeredMessage;

      return this._children[index]._visual;
    }

    /// <summary>
    /// Shows the arrow over the layer; Handled stops the bubbling event so elements above do not
    /// change the cursor.
    /// </summary>
    private void QueryCursorEventHandler(object sender, QueryCursorEventArgs e)
    {
      e.Cursor  = Cursors.Arrow;
      e.Handled = true;
    }

    //<<< Event Handlers
    private void GeneratedTooltipOpenHandler(object sender, UIElement target, Point position)
    {
      // /==============================================\
      // | Annotation Revive on Tooltip Event           |
      // |                                              |
      // | This procedure lets a non-active annotation  |
      // | to pop by TooltipEvent.                      |
      // | If multiple annotations are there, the last  |
      // | one is chosen for activation.                |
      // \==============================================/
      position += this._textView.ScrollOffset;
      // The point was shifted by the scroll offset first, giving the document-visual coordinates
      // these lookups take; when tempOffset is null the column filters below are skipped.
      var vl         = this._textView.GetVisualLineFromVisualTop(position.Y);
      var tempOffset = this._textView.GetPosition(position);

      // Every HideOnLostFocus child is hidden first, whether or not anything is revived.
      foreach(var c in this._children)
        if(c._behaviour.IsHideOnLostFocus())
          c._visual.Visibility = Visibility.Hidden;

      if(vl != null)
      {
        // Candidates must be hidden, flagged for revival, not deleted and on the hovered visual
        // line's first document line.
        var line   = vl.FirstDocumentLine.LineNumber;

        Child ac = null;
        foreach(var c in this._children)
          if(!c._visual.IsVisible &&
             !c._textAnchor.IsDeleted &&
             c._behaviour.IsReviveOnTooltipEvent() &&
             c._textAnchor.Line == line)
          {
            // The mouse column must lie right of the anchor column and, with a nonzero _length, at
            // most _length beyond it. Example: anchor column 5, length 3: columns 6 to 8 qualify,
            // 5 and 9 do not.
            if(tempOffset != null &&
               tempOffset.Value.Column - c._textAnchor.Column <= 0)
              continue;

            if(c._length != 0)
            {
              //If length is not zero
              if(tempOffset != null && c._textAnchor.Column + c._length < tempOffset.Value.Column)
                continue;
            }

            ac = c;
          }

        if(ac != null)
          ac._visual.Visibility = Visibility.Visible;
      }
    }

    /// <summary>
    /// A null element is ignored; any current message is replaced first, so only one exists.
    /// </summary>
    public void AddCenteredMessage(FrameworkElement visualMessage)
    {
      if(visualMessage != null)
      {
        this.RemoveCenteredMessage();
        this._centeredMessage = visualMessage;
        this.AddVisualChild(visualMessage);
        this.InvalidateArrange();
      }
    }

    public void RemoveCenteredMessage()
    {
      if(this._centeredMessage != null)
      {
        this.RemoveVisualChild(this._centeredMessage);
        this._centeredMessage = null;
      }
    }

    /// <summary>
    /// Detaches the listeners registered in the constructor; the null check makes a second call
    /// skip the tooltip generator.
    /// </summary>
    public void Dispose()
    {
      WeakEventManagerBase<TextViewWeakEventManager.VisualLinesChanged, ICSharpCode.AvalonEdit.Rendering.TextView>
        .RemoveListener(this._textView, this);

      WeakEventManagerBase<TextViewWeakEventManager.ScrollOffsetChanged, ICSharpCode.AvalonEdit.Rendering.TextView>
        .RemoveListener(this._textView, this);

      this.QueryCursor -= this.QueryCursorEventHandler;

      if(this._tooltipEvent != null)
      {
        this._tooltipEvent.ToolTipOpen -= this.GeneratedTooltipOpenHandler;
        this._tooltipEvent.Dispose();
        this._tooltipEvent = null;
      }

      WeakEventManagerT<EditorWeakEventManager.PositionChanged, Caret>.RemoveListener(this._textArea.Caret, this);
    }

    #endregion methods
  }
}
