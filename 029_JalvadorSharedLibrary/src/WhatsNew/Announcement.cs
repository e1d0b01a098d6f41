/*
 * Models one announcement stored as an XML file in its own folder, with title, text, category,
 * picture, page text, version and list order. Each content setter raises a change notification and
 * sets IsModified, but only when the value really changes. FromFile and LoadFile parse the file
 * through ReadXml, reading either just the header or the full content, and then clear IsModified.
 * Save writes the same layout back through WriteXml. Static helpers build timestamped names for
 * new entries and delete files or folders, showing failures in a message box instead of throwing.
 */
using System;
using System.IO;
using System.Xml;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.WhatsNew
{
  public class Announcement : NotifyPropertyChangedBase, IModified, ITextAndPicture
  {
    public Guid Guid { get; private set; }

    private string _title;
    public string Title
    {
      get { return _title; }
      set
      {
        if (_title != value)
        {
          _title = value;
          NotifyPropertyChanged(nameof(Title));
          IsModified = true;
        }
      }
    }

    private string _text;

    public string Text
    {
      get { return _text; }
      set
      {
        if (_text != value)
        {
          _text = value;
          NotifyPropertyChanged(nameof(Text));
          IsModified = true;
        }
      }
    }

    private string _category;
    public string Category
    {
      get { return _category; }
      set
      {
        if (_category != value)
        {
          _category = value;
          NotifyPropertyChanged(nameof(Category));
          IsModified = true;
        }
      }
    }

    public string File { get; private set; }

    public string Folder { get; private set; }

    private string _mpVersion;

    public string MPVersion
    {
      get { return _mpVersion; }
      set
      {
        if (_mpVersion != value)
        {
          _mpVersion = value;
          NotifyPropertyChanged(nameof(MPVersion));
          IsModified = true;
        }
      }
    }

    /// <summary>
    /// Wildcard patterns that match generated entry names; AnnouncementList.Load uses the folder
    /// pattern.
    /// </summary>
    public static readonly string s_DirectoryTempateFind = "A_*";
    public static readonly string s_FileTempateFind = "A_*.xml";

    private static readonly string s_FileTempateGenerate = "A_{0}-{1:D2}-{2:D2}_{3:D2}-{4:D2}-{5:D2}";

    public static string GenerateFileName()
    {
      return GenerateDirectoryName() + ".xaml";
    }

    /// <summary>
    /// Uses local time with every part except the year padded to two digits, so a time of 9:05:07
    /// gives a name ending in _09-05-07.
    /// </summary>
    public static string GenerateDirectoryName()
    {
      DateTime now = DateTime.Now;
      return string.Format(s_FileTempateGenerate, now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
    }


    private string _picture;
    public string Picture
    {
      get { return _picture; }
      set
      {
        if (_picture != value)
        {
          _picture = value;
          NotifyPropertyChanged(nameof(Picture));
          IsModified = true;
        }
      }
    }

    private int _orderInList;
    public int OrderInList
    {
      get { return _orderInList; }
      set
      {
        if (_orderInList != value)
        {
          _orderInList = value;
          NotifyPropertyChanged(nameof(OrderInList));
          IsModified = true;
        }
      }
    }
    private bool _isModified;
    public bool IsModified
    {
      get { return _isModified; }
      set
      {
        if (_isModified != value)
        {
          _isModified = value;
          NotifyPropertyChanged(nameof(IsModified));
        }
      }
    }

    /// <summary>
    /// Tells whether Text, Picture and PageText have been read; ViewModel loads the full file on
    /// demand when this is false.
    /// </summary>
    private bool _isContentLoaded;
    public bool IsContentLoaded
    {
      get { return _isContentLoaded; }
      set
      {
        if (_isContentLoaded != value)
        {
          _isContentLoaded = value;
          NotifyPropertyChanged(nameof(IsContentLoaded));
        }
      }
    }

    private string _pageText;
    public string PageText
    {
      get { return _pageText; }
      set
      {
        if (_pageText != value)
        {
          _pageText = value;
          NotifyPropertyChanged(nameof(PageText));
          IsModified = true;
        }
      }
    }

    public Announcement Owner
    {
      get { return this; }
    }

    public static readonly string s_File = "Announcement.xaml";

    /// <summary>
    /// The Guid is fixed here; instances made through FromFile take their Guid from the file
    /// instead.
    /// </summary>
    public Announcement(string file, Guid guid)
      : this(file)
    {
      Guid = guid;
    }

    /// <summary>
    /// Rejects a null or empty path and derives Folder from it; picture names are later resolved
    /// against that folder.
    /// </summary>
    private Announcement(string file)
    {
      if (string.IsNullOrEmpty(file))
        throw new ArgumentException("file");

      File = file;
      Folder = Path.GetDirectoryName(file);
    }

    private const string _keyAnnouncement = "announcement";

    /// <summary>
    /// Attributes are written before any element because an XmlWriter cannot add attributes once
    /// child content has started, so this must run right after the Announcement start element is
    /// opened. Only the picture's file name is stored.
    /// </summary>
    internal void WriteXml(XmlWriter writer)
    {
      if (!string.IsNullOrEmpty(Category))
        writer.WriteAttributeString("Category", Category);

      writer.WriteAttributeString("Guid", Guid.ToString());

      if (!string.IsNullOrEmpty(MPVersion))
        writer.WriteAttributeString("MPVersion", MPVersion);

      writer.WriteAttributeString("OrderInList", OrderInList.ToString());
      writer.WriteElementString("Title", Title ?? string.Empty);
      writer.WriteElementString("Text", _text ?? string.Empty);
      if (_picture != null)
        writer.WriteElementString("Picture", Path.GetFileName(_picture));

      writer.WriteElementString("PageText", PageText ?? string.Empty);
    }

    /// <summary>
    /// Writes an indented UTF-8 document whose root is Announcement, at the path File combined with
    /// directory.
    /// </summary>
    public void Save(string directory)
    {
      XmlWriterSettings s = new XmlWriterSettings() { Indent = true, Encoding = System.Text.Encoding.UTF8 };
      using (XmlWriter xwrt = XmlWriter.Create(Path.Combine(directory, File), s))
      {
        xwrt.WriteStartElement("Announcement");
        WriteXml(xwrt);
        xwrt.WriteEndElement();
      }
    }

    private static XmlReaderSettings _xrs = new XmlReaderSettings()
    {
      IgnoreComments = true,
    };

    /// <summary>
    /// LoadFile swallows errors, so a broken file still yields an instance, possibly with few or no
    /// fields set.
    /// </summary>
    internal static Announcement FromFile(string file, bool loadContent)
    {
      Announcement result = new Announcement(file);
      result.LoadFile(file, loadContent);
      return result;
    }
 
    /// <summary>
    /// Any failure, such as a non-numeric OrderInList or a malformed Guid, is shown in an error
    /// message box rather than thrown.
    /// </summary>
    public void LoadFile(string file, bool loadContent)
    {
      try
      {
        using (XmlReader reader = XmlReader.Create(file, _xrs))
          ReadXml(reader, loadContent);
      }
      catch (Exception ex)
      {
        MPMessageBox.Show(MPMessageBox.Outlook.Error, null, Localizable.StrError, ex.Message, true);
      }
    }

    /// <summary>
    /// Title, Category and the content fields are gathered in locals and assigned only after
    /// parsing. If the root element is not named Announcement, nothing is parsed and Title and
    /// Category become null.
    /// </summary>
    internal void ReadXml(XmlReader reader, bool loadContent)
    {
      string title = null, text = null, picture = null, category = null, pageText = null;
      reader.MoveToContent();
      if (reader.Name.Equals("Announcement"))
      {
        // The first callback receives name/value pairs for root attributes, the second receives
        // element readers; any name not handled returns Undef.
        reader.ReadXmlNode(
          (n, v) =>
          {
            switch (n)
            {
              case "Category":
                category = v;
                break;

              case "Guid":
                Guid = new Guid(v);
                break;

              case "MPVersion":
                // MPVersion and OrderInList go through their setters and so raise IsModified,
                // which is cleared again at the end of this method.
                MPVersion = v;
                break;

              case "OrderInList":
                OrderInList = int.Parse(v);
                break;

              default:
                return XmlNodeReadResult.Undef;
            }

            return XmlNodeReadResult.NoError;
          },
          r =>
          {
            switch (r.Name)
            {
              case "Title":
                title = reader.ReadXmlNodeText() ?? string.Empty;
                // In header-only mode, reading ends after Title, so Text, Picture and PageText are
                // not read.
                if (!loadContent)
                  return XmlNodeReadResult.Stop;
                break;

              case "Text":
                text = reader.ReadXmlNodeText() ?? string.Empty;
                break;

              case "Picture":
                picture = reader.ReadXmlNodeText() ?? string.Empty;
                break;

              case "PageText":
                pageText = reader.ReadXmlNodeText() ?? string.Empty;
                break;

              default:
                return XmlNodeReadResult.Undef;
            }

            return XmlNodeReadResult.NoError;
          });
      }

      Title = title;
      Category = category;
      if (loadContent)
      {
        Text = text;
        // The stored bare file name becomes a full path inside the entry's folder.
        Picture = picture != null ? Path.Combine(Folder, picture) : null;
        PageText = pageText;
      }

      IsModified = false;
      IsContentLoaded = loadContent;
    }

    public string GetFullPath(string local)
    {
      return Path.Combine(Folder, local);
    }

    private void SafeDeleteLocalFile(string file)
    {
      if (string.IsNullOrEmpty(file))
        return;

      SafeDeleteFile(GetFullPath(file));
    }

    /// <summary>
    /// Ignores empty paths and reports any deletion error in a message box.
    /// </summary>
    public static void SafeDeleteFile(string file)
    {
      if (string.IsNullOrEmpty(file))
        return;

      try
      {
        System.IO.File.Delete(file);
      }
      catch (Exception ex)
      {
        MPMessageBox.Show(MPMessageBox.Outlook.Error, null, Localizable.StrError, ex.Message, true);
      }
    }

    public static void SafeDeleteFolder(string folder)
    {
      if (string.IsNullOrEmpty(folder))
        return;

      try
      {
        Directory.Delete(folder, true);
      }
      catch (Exception ex)
      {
        MPMessageBox.Show(MPMessageBox.Outlook.Error, null, Localizable.StrError, ex.Message, true);
      }
    }

    /// <summary>
    /// Removes the entry's folder recursively, together with its XML file and picture.
    /// </summary>
    public void DeleteContent()
    {
      SafeDeleteFolder(Folder);
    }
  }
}
