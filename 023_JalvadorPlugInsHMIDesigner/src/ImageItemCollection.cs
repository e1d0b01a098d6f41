/*
 * Keeps an observable list of image items tied to a required owning design item, and finds an item
 * by its image file name.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Jalvador.PlugIns.HMIDesigner
{
  public class ImageItemCollection : ObservableCollection<ImageItem>
  {
    public ImageItemCollection(DesignItem owner)
    {
      if (owner == null) throw new ArgumentNullException("owner");
      _owner = owner;
    }

    public DesignItem Owner { get { return _owner; } }

    #region HELPERS
    public ImageItem FindByFileName(string fileName)
    {
      if (fileName == null) return null;
      // Compares ordinally and ignores case, so "A.PNG" matches "a.png"; if several items match,
      // the first in list order wins.
      return this.FirstOrDefault(m => string.Compare(fileName, m.Image.FileName, StringComparison.OrdinalIgnoreCase) == 0);
    } 
    #endregion

    DesignItem _owner;
  }
}
