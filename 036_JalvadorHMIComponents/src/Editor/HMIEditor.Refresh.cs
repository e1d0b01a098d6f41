namespace Jalvador.HMIComponents.Editor
{
   public partial class HMIEditor
   {
      /// <summary>
      /// How often the page's bindings are read from the controller (ms); a change marks the page
      /// modified.
      /// </summary>
      public int BindingRefreshPeriod
      {
         get { return _pageHost != null ? _pageHost.BindingRefreshPeriod : 0; }
         set
         {
            if (_pageHost != null && _pageHost.BindingRefreshPeriod != value)
            {
               _pageHost.BindingRefreshPeriod = value;
               IsPageModified = true;
            }
         }
      }

      /// <summary>
      /// Loads the page again from its file after the file changed on disk (the page of that
      /// name only).
      /// </summary>
      public void SyncWithFile(string pageName)
      {
         if (_page == null || _folderProivider == null || _page.Name != pageName)
            return;
         LoadPage(_page, _folderProivider, _tgt, null);
      }
   }
}
