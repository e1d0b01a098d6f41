/*
 * Serializes Bookmark models through CodeElementSerializer, giving its attribute names for
 * program, line, column, SFC child and network position, and passing 0 where BreakpointSerializer
 * passes 1.
 */
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary;
using Bookmark = Jalvador.PlugIns.IEC61131_3.Models.Bookmark;

namespace Jalvador.PlugIns.IEC61131_3.Services
{
    internal class BookmarkSerializer : CodeElementSerializer<Bookmark>
    {
        public const string s_keyBookmark = "Bookmark";

        public BookmarkSerializer() :
            base("ProgramName", "Line", "LineBase", "Col", "IsSFCChild", "SFCChildType", "SFCChildID", 0, "NetworkID", "IsInHeader")
        { }
    }
}
