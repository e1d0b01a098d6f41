/*
 * Holds announcements loaded from per-entry subfolders, sorted by descending OrderInList. Load
 * fills the collection from disk and reports missing folders, while the order helpers maintain the
 * numbering.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.WhatsNew
{
  public class AnnouncementList : System.Collections.ObjectModel.ObservableCollection<Announcement>
  {
    public AnnouncementList()
    {
    }

    /// <summary>
    /// Creates the list on the first error, so callers get null when nothing went wrong.
    /// </summary>
    private static void AddError(ref List<string> list, string error)
    {
      if (list == null)
        list = new List<string> { error };
      else
        list.Add(error);
    }

    public int GetMaxOrderInList()
    {
      int maxOrder = 0;
      for (int index = 0; index < Count; ++index)
      {
        int orderInList = this[index].OrderInList;
        if (maxOrder < orderInList)
          maxOrder = orderInList;
      }
      return maxOrder;
    }

    /// <summary>
    /// Returns null unless dir is missing. Subfolders without Announcement.xaml go into emptyDirs,
    /// which stays null when there are none.
    /// </summary>
    public List<string> Load(string dir, bool loadContent, out List<string> emptyDirs)
    {
      List<string> list = null;
      List<string> emptyDirsTemp = null;
      if (Directory.Exists(dir))
      {
        string[] directories = Directory.GetDirectories(dir, Announcement.s_DirectoryTempateFind);
        foreach (string text in directories)
        {
          string fileName = Path.Combine(text, Announcement.s_File);
          if (File.Exists(fileName))
          {
            Announcement item = Announcement.FromFile(fileName, loadContent);
            Add(item);
          }
          else
          {
            if (emptyDirsTemp == null)
              emptyDirsTemp = new List<string>();
            emptyDirsTemp.Add(text);
          }
        }
      }
      else
        AddError(ref list, string.Format(Localizable.StrTheFolderDoesNotExist0, dir));

      // The comparer puts higher OrderInList values first, for example 5, 2, 0.
      this.Sort((x, y) => x.OrderInList < y.OrderInList ? 1 : x.OrderInList > y.OrderInList ? -1 : 0);
      emptyDirs = emptyDirsTemp;
      return list;
    }

    /// <summary>
    /// Renumbers from Count-1 down to 0 to match the descending sort, so three items get 2, 1 and
    /// 0.
    /// </summary>
    public void UpdateElementOrderInList()
    {
      int order = Count;
      for (int i = 0; i < Count; ++i)
        this[i].OrderInList = --order;
    }


  }
}
