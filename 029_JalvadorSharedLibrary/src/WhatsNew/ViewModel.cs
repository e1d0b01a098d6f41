/*
 * Splits an announcement list into the hot entries, those of the newest MPVersion, and a full list
 * with the hot entries first, optionally grouping both lists under category headers. Hot entries
 * get their full content at construction, and other entries are loaded when DisplayHotOnly is
 * switched off.
 */
using System;
using System.Collections.Generic;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Properties;

#pragma warning disable SA1308 // Variable names should not be prefixed

namespace Jalvador.SharedLibrary.WhatsNew
{
  public class ViewModel : NotifyPropertyChangedBase
  {
    /// <summary>
    /// Placeholder entries with a dummy path and an empty Guid, marked as loaded so that no file
    /// read is attempted for them.
    /// </summary>
    internal class WhatsNewSummaryList : Announcement
    {
      public WhatsNewSummaryList()
        : base(":dummy:", Guid.Empty)
      {
        Title = Localizable.StrWhats_sNew;
        IsContentLoaded = true;
      }
    }

    internal class Category : Announcement
    {
      public Category(string title)
        : base(":dummy:", Guid.Empty)
      {
        Title = title;
        IsContentLoaded = true;
      }
    }

    public static readonly Announcement SummaryListItem = new WhatsNewSummaryList();
    private List<Announcement> _hotItems = new List<Announcement>();
    private List<Announcement> _allItems = new List<Announcement>();
    public IList<Announcement> AllAnnouncements { get { return _allItems; } }
    public IList<Announcement> HotAnnouncements { get { return _hotItems; } }
    public ViewModel(AnnouncementList all, bool addCategories)
    {
      // Picks the newest version by ordinal comparison, starting from an empty string, so a null
      // version never wins.
      string hotMPVersion = string.Empty;
      foreach (Announcement item in all)
      {
        string itemMPVersion = item.MPVersion;
        if (string.CompareOrdinal(itemMPVersion, hotMPVersion) > 0)
          hotMPVersion = itemMPVersion;
      }

      _allItems.Capacity = all.Count + 1;
      // This is set before the lists are filled, so the setter's loading loop sees no items; the
      // loop below loads the hot entries itself.
      DisplayHotOnly = true;
      foreach (Announcement item in all)
      {
        if (item.MPVersion == hotMPVersion)
        {
          if (!item.IsContentLoaded)
            item.LoadFile(item.File, true);

          _hotItems.Add(item);
        }
        else
          _allItems.Add(item);
      }

      _allItems.InsertRange(0, _hotItems);
      if (addCategories)
      {
        InsertCategories(_allItems);
        InsertCategories(_hotItems);
      }
    }

    /// <summary>
    /// Sorts by category, then inserts a header before each run of equal non-empty categories and
    /// skips over the run. For example, null, A, A, B becomes null, header A, A, A, header B, B.
    /// The headers carry no category themselves.
    /// </summary>
    private void InsertCategories(List<Announcement> lst)
    {
      lst.Sort((a, b) => string.Compare(a.Category, b.Category));
      for (int i = 0; i < lst.Count;)
      {
        string category = lst[i].Category;
        if (!string.IsNullOrEmpty(category))
        {
          lst.Insert(i, new Category(category));
          ++i;
        }

        for (++i; i < lst.Count && lst[i].Category == category; ++i)
        {
          ;
        }
      }
    }

    private bool _displayHotOnly;

    public bool DisplayHotOnly
    {
      get { return _displayHotOnly; }
      set
      {
        if (_displayHotOnly != value)
        {
          _displayHotOnly = value;
          // Loads the full content of whichever list becomes visible, skipping entries that are
          // already loaded.
          foreach (Announcement item in _displayHotOnly ? _hotItems : _allItems)
          {
            if (!item.IsContentLoaded)
              item.LoadFile(item.File, true);
          }

          NotifyPropertyChanged(nameof(DisplayHotOnly));
        }
      }
    }

    private object _selectedItem;
    public object SelectedItem
    {
      get { return _selectedItem; }
      set
      {
        if (_selectedItem != value)
        {
          _selectedItem = value;
          NotifyPropertyChanged(nameof(SelectedItem));
        }
      }
    }
  }
}
