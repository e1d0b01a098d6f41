/*
 * Builds a separate collection of announcements by deserializing each entry's file with
 * XmlSerializer. DeserializeFromXMLFile opens the file and passes an XmlReader to
 * DeserializeFromXMLReader, which turns every failure into an ApplicationException whose message
 * names the source.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using Jalvador.SharedLibrary.Properties;
#pragma warning disable SA1023 // Field should not have modifier: readonly

namespace Jalvador.SharedLibrary.WhatsNew
{
  internal class WhatsNew
  {
    public ObservableCollection<Announcement> Announcements { get; } = new ObservableCollection<Announcement>();

    public WhatsNew()
    {
    }
    public void Load(AnnouncementList list)
    {
      foreach (Announcement a in list)
      {
        Announcement txt;
        DeserializeFromXMLFile(a.File, out txt);
        Announcements.Add(txt);
      }
    }
    public static void DeserializeFromXMLReader<T>(XmlReader reader, out T data)
      where T : class
    {
      if (reader == null)
        throw new ArgumentNullException("reader");

      try
      {
        XmlSerializer ser = new XmlSerializer(typeof(T));
        T result = ser.Deserialize(reader) as T;
        // A null or wrongly typed result is thrown here and then caught below, so it too is
        // rewrapped with the processing location.
        if (result == null)
          throw new ApplicationException(string.Format(Localizable.ErrDeserializeDataTypeX, typeof(T).Name));

        data = result;
      }
      catch (Exception ex)
      {
        // The message joins the outer error, the inner error in brackets when there is one, and
        // the reader's BaseURI.
        StringBuilder sb = new StringBuilder(ex.Message);
        if (ex.InnerException != null)
        {
          sb.Append("\n[");
          sb.Append(ex.InnerException.Message);
          sb.Append("]\n");
        }

        sb.AppendFormat(Localizable.StrProcessing_0_, reader.BaseURI);
        throw new ApplicationException(sb.ToString(), ex);
      }
    }

    public static void DeserializeFromXMLFile<T>(string file, out T data)
      where T : class
    {
      if (string.IsNullOrEmpty(file))
        throw new ArgumentException("file");

      // FileShare.Read lets other readers open the file at the same time; whitespace nodes are
      // ignored while deserializing.
      using (Stream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
      {
        XmlReaderSettings s = new XmlReaderSettings();
        s.IgnoreWhitespace = true;
        using (XmlReader reader = XmlReader.Create(stream, s))
          DeserializeFromXMLReader(reader, out data);

        stream.Close();
      }
    }
  }
}
