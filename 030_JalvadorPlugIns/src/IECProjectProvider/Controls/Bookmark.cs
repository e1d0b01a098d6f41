/*
 * A code location with fixed key names; empty variable and type keys skip those fields, and XML
 * without a version reads as version 0.
 */
namespace Jalvador.PlugIns.IECProjectProvider.Controls
{
    using Jalvador.SharedLibrary;

    public class Bookmark : CodeElement
    {
        public const string s_keyBookmark = "Bookmark";

        public Bookmark(IProject container)
            : base("ProgramName", "Line", "Col", "IsSFCChild", "SFCChildType", "SFCChildID", string.Empty, string.Empty, string.Empty, 0, container)
        {
        }
    }
}
