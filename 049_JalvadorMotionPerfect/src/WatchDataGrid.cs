/*
 * Narrows the inherited delete rule, so a delete can run only when the base grid allows it and no
 * selected watch entry is a non-root entry.
 */
using System.Windows.Controls;
using System.Windows.Input;

using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public class WatchDataGrid : ToolDataGrid
    {
        #region overrides
        protected override void OnCanExecuteDelete(CanExecuteRoutedEventArgs e)
        {
            base.OnCanExecuteDelete(e);
            if (e.CanExecute)
            {
                foreach (var item in SelectedItems)
                {
                    // Selected items of other types are skipped, so they never block deletion; the
                    // first non-root entry found cancels it.
                    var wd = item as WatchVariableEntry;
                    if (wd != null && !wd.IsRoot)
                    {
                        e.CanExecute = false;
                        return;
                    }
                }
            }
        }
        #endregion overrides
    }
}
