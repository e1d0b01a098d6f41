/*
 * Paints a thin overview-margin bar beside each line that holds a text match or a valid
 * find/replace result from the editor's active result presenter. Three kinds of event feed
 * FillContainer: editor property changes, presenter result changes and text-match collection
 * changes. FillContainer clears the affected decoration kinds from this margin's own line
 * container, collects new per-line records and hands them to a thread-pool worker. The worker
 * applies them on the UI dispatcher in batches, pausing between batches and queuing redraws. A
 * later fill or Dispose cancels a running worker through one token source guarded by a lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Media;

namespace Jalvador.SharedLibrary.TextEditing
{
  public class DocumentFindReplaceMargin : DocumentMarginBase
  {
    /// <summary>
    /// The only presenter whose result-change event is subscribed; it is swapped when the editor
    /// reports a new active presenter.
    /// </summary>
    Interfaces.IEditorNavigationItemsPresenter _activePresenter;
    /// <summary>
    /// Token source of the worker now applying decorations, or null when none runs; it is read and
    /// replaced only under _setDecorationLock.
    /// </summary>
    CancellationTokenSource _cancellationTokenSetDecorations;

    /// <summary>
    /// Number of records each dispatcher call in SetDecorations applies; SetDecorations also uses
    /// it as the sleep in milliseconds between batches.
    /// </summary>
    const int MAX_DECORATIONS_PER_ITERATION = 200;
    /// <summary>
    /// Set first in Dispose, so FillContainer calls from events that arrive late return at once.
    /// </summary>
    private bool _disposed = false;
    private readonly object _setDecorationLock = new object();

    /// <summary>
    /// The marks live in a line container of their own, so refilling them leaves the modification
    /// marks of the editor untouched.
    /// </summary>
    public DocumentFindReplaceMargin(TextEditorBase textEditor) : base(textEditor, new LineFeatureContainer(textEditor.Document))
    {
      // Dispose detaches each of these handlers. TextMatches is checked for null, so an editor
      // without a match collection still gets a working margin.
      textEditor.PropertyChanged += TextEditor_PropertyChanged;
      if (textEditor.TextMatches != null)
      {
        textEditor.TextMatches.CollectionChanging += TextMatches_CollectionChanging;
        textEditor.TextMatches.CollectionChanged += TextMatches_CollectionChanged;
      }
      _activePresenter = textEditor.ActiveFindReplaceResultPresenter;
      if (_activePresenter != null)
        _activePresenter.FindReplaceResultsChanged += ActivePresenter_FindReplaceResultsChanged;
    }

    /// <summary>
    /// Marks the margin disposed, cancels any worker under the lock, detaches from the editor and
    /// presenter, and disposes its own container before the base class drops its references. After
    /// that, a pending dispatcher callback reads LinesFeatures as null and skips its slice.
    /// </summary>
    public override void Dispose()
    {
      _disposed = true;
      lock (_setDecorationLock)
      {
        _cancellationTokenSetDecorations?.Cancel();
        _cancellationTokenSetDecorations = null;
      }
      // On a second Dispose the base class has already cleared TextEditor and LinesFeatures, so
      // both blocks are skipped.
      var textEditor = TextEditor;
      if (textEditor != null)
      {
        textEditor.PropertyChanged -= TextEditor_PropertyChanged;
        if (textEditor.TextMatches != null)
        {
          textEditor.TextMatches.CollectionChanging -= TextMatches_CollectionChanging;
          textEditor.TextMatches.CollectionChanged -= TextMatches_CollectionChanged;
        }
      }
      if (_activePresenter != null)
        _activePresenter.FindReplaceResultsChanged -= ActivePresenter_FindReplaceResultsChanged;
      _activePresenter = null;
      LinesFeatures?.Dispose();
      base.Dispose();
    }

    void TextEditor_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only a change of active presenter matters. The handler moves from the old presenter to the
      // new one, then rebuilds just the find/replace marks, so results of the previous presenter
      // disappear.
      if (e.PropertyName == nameof(TextEditor.ActiveFindReplaceResultPresenter))
      {
        if (_activePresenter != null)
          _activePresenter.FindReplaceResultsChanged -= ActivePresenter_FindReplaceResultsChanged;
        _activePresenter = TextEditor.ActiveFindReplaceResultPresenter;
        if (_activePresenter != null)
          _activePresenter.FindReplaceResultsChanged += ActivePresenter_FindReplaceResultsChanged;
        FillContainer(LineDecorationIndex.FindReplaceResultHighlight);
      }
    }

    void ActivePresenter_FindReplaceResultsChanged(object sender, EventArgs e)
    {
      FillContainer(LineDecorationIndex.FindReplaceResultHighlight);
    }

    /// <summary>
    /// Both the changing and changed notifications trigger a refill; the refill from
    /// CollectionChanged cancels any worker still running from the CollectionChanging refill.
    /// </summary>
    private void TextMatches_CollectionChanging(object sender, NotifyCollectionChangingEventArgs e)
    {
      FillContainer(LineDecorationIndex.TextMatchesHighlight);
    }

    private void TextMatches_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      FillContainer(LineDecorationIndex.TextMatchesHighlight);
    }

    /// <summary>
    /// dec lists the decoration kinds to rebuild; marks of any kind not listed stay as they are.
    /// Text matches are added only when the collection is non-empty, and presenter results only
    /// when a presenter is set.
    /// </summary>
    void FillContainer(params LineDecorationIndex[] dec)
    {
      if (_disposed) return;

      lock (_setDecorationLock)
      {
        // Cancelling before RemoveAllDecorations stops an older worker from re-adding marks of a
        // kind about to be cleared, because the worker checks the token before each SetDecoration
        // call.
        _cancellationTokenSetDecorations?.Cancel();
        _cancellationTokenSetDecorations = null;
      }

      var toDecorate = new List<LineDecorationInfo>();
      LinesFeatures.RemoveAllDecorations(dec);

      if (dec.Contains(LineDecorationIndex.TextMatchesHighlight) && TextEditor.TextMatches?.Any() == true)
      {
        var data = default(QuickTextMatch[]);
        try
        {
          // The matches are snapshotted into an array. If copying throws, the error is logged,
          // data stays null and no text-match marks are added.
          data = TextEditor.TextMatches.ToArray();
        }
        catch (Exception ex)
        {
          Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None);
        }
        if (data != null && data.Length != 0)
          toDecorate.AddRange(data.Select(item => new LineDecorationInfo(item.Line - 1, LineDecorationIndex.TextMatchesHighlight, item, true)));
      }

      if (dec.Contains(LineDecorationIndex.FindReplaceResultHighlight) && _activePresenter != null)
      {
        // Results marked NotValid are dropped before the editor narrows them to the current item.
        // A result the editor maps to line -1 gets no mark.
        var results = TextEditor.GetResultsForCurrentItem(_activePresenter.FindReplaceResults.Where(item => item.Status != Interfaces.FindReplaceResultStatus.NotValid));
        foreach (var result in results)
        {
          var line = TextEditor.ToTextEditorDocumentLine(result);
          if (line != -1)
            toDecorate.Add(new LineDecorationInfo(line, LineDecorationIndex.FindReplaceResultHighlight, result, false));
        }
      }

      // With nothing to add, no worker is queued and the cleared state remains. The list and token
      // travel to the worker as one object array, which SetDecorations unpacks by position.
      if (toDecorate.Count > 0)
      {
        lock (_setDecorationLock)
        {
          _cancellationTokenSetDecorations?.Cancel();
          _cancellationTokenSetDecorations = new CancellationTokenSource();
          ThreadPool.QueueUserWorkItem(new WaitCallback(SetDecorations), new object[] { toDecorate, _cancellationTokenSetDecorations.Token });
        }
      }
    }

    /// <summary>
    /// Runs on a thread-pool thread. It walks the list in slices and waits for each slice to be
    /// applied on the dispatcher at ApplicationIdle priority, then sleeps. Every fifth slice queues
    /// an InvalidateVisual, and a final one is queued unless the last slice already did. Example
    /// with 1050 records: six slices (the last has 50), a redraw after the fifth, then
    /// visualUpdater ends at 4, so a final redraw follows.
    /// </summary>
    private void SetDecorations(object data)
    {
      var values = data as object[];
      if (values != null)
      {
        var toDecorate = values[0] as List<LineDecorationInfo>;
        var cancellationToken = (CancellationToken)values[1];

        var j = 0;
        var visualUpdater = 5;
        for (; j < toDecorate.Count; j += MAX_DECORATIONS_PER_ITERATION)
        {
          if (cancellationToken.IsCancellationRequested)
            return;
          if (visualUpdater == 0)
            visualUpdater = 5;
          // The count is clipped so the last slice takes only what remains; with 1050 records, the
          // slice at j = 1000 takes 50.
          var singleStepItems = toDecorate.GetRange(j, Math.Min(toDecorate.Count - j, MAX_DECORATIONS_PER_ITERATION));
          var result = LinesFeatures;
          if (result != null)
          {
            // The container is read again inside the callback because Dispose may clear it before
            // the UI thread runs this. A cancelled token stops mid-slice, and an exception from
            // SetDecoration is logged at Debug level and ends only that slice.
            Dispatcher.Invoke(() =>
            {
              try
              {
                var container = LinesFeatures;
                if (container != null)
                {
                  foreach (var item in singleStepItems)
                  {
                    if (cancellationToken.IsCancellationRequested)
                      return;
                    container.SetDecoration(item.Line, item.DecorationIndex, item.Owner, item.IsImmutable);
                  }
                }
              }
              catch (Exception ex)
              {
                Logger.LogMessage(LogMessageType.Debug, ex.Message, ex, LogMessageSystemInfo.None);
              }
            }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
          }

          // Cancellation is checked before and after the pause, so a superseded worker queues no
          // further redraws.
          if (cancellationToken.IsCancellationRequested)
            return;
          //https://docs.microsoft.com/en-us/dotnet/api/system.windows.threading.dispatcherpriority
          //System.Windows.Threading.DispatcherPriority.ApplicationIdle (2):
          //Operations are processed when the application is idle.
          Thread.Sleep(MAX_DECORATIONS_PER_ITERATION);
          if (cancellationToken.IsCancellationRequested)
            return;
          visualUpdater--;
          if (visualUpdater == 0)
          {
            Dispatcher.BeginInvoke(new Action(() =>
            {
              InvalidateVisual();
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
          }
        }
        //the last step
        if (visualUpdater > 0 && !cancellationToken.IsCancellationRequested)
        {
          Dispatcher.BeginInvoke(new Action(() =>
          {
            InvalidateVisual();
          }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }
      }
    }

    /// <summary>
    /// One pending mark carried from FillContainer to the worker: the line, the decoration kind,
    /// the owner object handed to the container, and the immutability flag.
    /// </summary>
    private struct LineDecorationInfo
    {
      internal readonly int Line;
      internal readonly LineDecorationIndex DecorationIndex;
      internal readonly object Owner;
      internal readonly bool IsImmutable;
      internal LineDecorationInfo(int line, LineDecorationIndex lineDecorationIndex, object owner, bool isImmutable)
      {
        Line = line;
        DecorationIndex = lineDecorationIndex;
        Owner = owner;
        IsImmutable = isImmutable;
      }
    }

    /// <summary>
    /// Shared by every instance; with rank 1 it beats LineBrushInfo.Empty in OnRender's per-line
    /// choice.
    /// </summary>
    private static DocumentMarginBase.LineBrushInfo _lineBrushInfo = new LineBrushInfo(new SolidColorBrush(Colors.DarkViolet), 1);

    /// <summary>
    /// Both decoration kinds return the same brush, so a line carrying both is drawn as one bar.
    /// </summary>
    protected override LineBrushInfo GetBrushForLine(LineFeature lineFeature)
    {
      if (lineFeature.HasDecorator(LineDecorationIndex.TextMatchesHighlight)
          || lineFeature.HasDecorator(LineDecorationIndex.FindReplaceResultHighlight))
      {
        return _lineBrushInfo;
      }
      return LineBrushInfo.Empty;
    }
  }
}
