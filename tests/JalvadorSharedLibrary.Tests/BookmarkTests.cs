using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Jalvador.SharedLibrary;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    public class BookmarkTests
    {
        [Fact]
        public void BookmarksFollowAnEditAndComeBackFromTheProgramMetadata()
        {
            var bookmarks = new BookmarkCollection();
            bookmarks.ToggleAtLine(12);
            bookmarks.ToggleAtLine(3);
            bookmarks.ToggleAtLine(8);
            bookmarks.ToggleAtLine(8);          // a second toggle removes it again

            // three lines deleted from line 10: the bookmark on 12 goes, one below would move up
            bookmarks.ToggleAtLine(15);
            bookmarks.AdjustLineNumbers(10, -3);
            Assert.Equal(new[] { 3, 12 }, bookmarks.Select(b => b.Line));

            var sb = new StringBuilder();
            using (var writer = XmlWriter.Create(sb))
            {
                writer.WriteStartElement("Metadata");
                bookmarks.SaveAsXml(writer);
                writer.WriteEndElement();
            }
            var doc = new XmlDocument();
            doc.LoadXml(sb.ToString());

            var loaded = new BookmarkCollection();
            loaded.LoadFromXml((XmlElement)doc.DocumentElement.FirstChild);
            Assert.Equal(new[] { 3, 12 }, loaded.Select(b => b.Line));
        }
    }
}
