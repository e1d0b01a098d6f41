using System.Xml;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The bookmarks of a program, ordered by line, saved with the program's metadata.
    /// </summary>
    public class BookmarkCollection : CodeLineElementCollection<Bookmark>
    {
        public const string _keyObjectName = "Bookmarks";

        /// <summary>
        /// Removes the bookmark on the line, or adds one when there is none.
        /// </summary>
        public void ToggleAtLine(int line)
        {
            var bookmark = GetAtLine(line);
            if (bookmark != null)
                Remove(bookmark);
            else
                AddSorted(new Bookmark(line));
        }

        public void LoadFromXml(XmlElement element)
        {
            foreach (XmlNode node in element.ChildNodes)
            {
                var serElement = node as XmlElement;
                if (serElement != null && serElement.Name == Bookmark._keyObjectName)
                    AddSorted(Bookmark.FromXml(serElement));
            }
        }

        public void SaveAsXml(XmlWriter sw)
        {
            base.SaveAsXml(sw, _keyObjectName);
        }
    }
}
