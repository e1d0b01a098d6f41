using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// What the system block registry tells of its blocks for display: the title of the library a
    /// block comes from, and the text that describes a block.
    /// </summary>
    public static class FunctionBlocks
    {
        /// <summary>
        /// The title of the library with the given symbol; empty when the registry has none.
        /// </summary>
        public static string GetLibName(string symbol)
        {
            using (DBReg.LockStringValueBuffer())
                return PtrToString.PtrToStringUnicode(DBReg.GetLibraryTitle(symbol)) ?? string.Empty;
        }

        /// <summary>
        /// "Name (library): comment" for a block of the registry; empty for another name.
        /// </summary>
        public static string GetBlockInfo(string blockName)
        {
            uint id = DBReg.FindBlock(blockName);
            if (id == 0)
                return string.Empty;
            string library;
            using (DBReg.LockStringValueBuffer())
                library = GetLibName(PtrToString.PtrToStringUnicode(DBReg.GetBlockLibName(id)));
            System.Text.StringBuilder comment = new System.Text.StringBuilder((int)DBReg.GetCommentLength(1, 1, blockName) + 1);
            DBReg.GetComment(1, 1, blockName, comment, (uint)comment.Capacity);
            return comment.Length == 0 ? string.Empty : string.Format("{0} ({1}): {2}", blockName, library, comment);
        }
    }
}
