/*
 * Exposes find results and code labels for navigation, raises an event when the results change,
 * and is told which result and label became active.
 */
using System;
using System.Collections.Generic;

namespace Jalvador.SharedLibrary.Interfaces
{
  public interface IEditorNavigationItemsPresenter
  {
    event EventHandler FindReplaceResultsChanged;
    IEnumerable<IFindReplaceResult> FindReplaceResults { get; }
    IEnumerable<CodeLabel> CodeLabels { get; }
    void OnActiveNavigationItemChanged(IFindReplaceResult activeResult, CodeLabel codeLabel);
  }
}
