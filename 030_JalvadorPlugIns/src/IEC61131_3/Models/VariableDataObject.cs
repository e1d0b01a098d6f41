using System;
using System.Windows;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// The drag and drop data of a variable, as the engine's editors exchange it under the
    /// "CF_K5DBEDIT" format: the text to insert, the offset and the ID the comment is kept under
    /// (the variable's own), one to a line
    /// (this build's own layout of the format). The variable itself and its name as plain text
    /// go along for the editors that take those.
    /// </summary>
    public static class VariableDataObject
    {
        /// <summary>
        /// The format name the editors look for.
        /// </summary>
        public const string DataFormat = "CF_K5DBEDIT";

        /// <summary>
        /// The data to drag for a variable; null for no variable.
        /// </summary>
        public static DataObject CreateVariableDataObject(IECObjectVariable variable)
        {
            if (variable == null)
                return null;
            string text = variable.DisplayName;
            DataObject data = new DataObject();
            data.SetData(DataFormat, Serialize(text, string.Empty, variable.ItemID));
            data.SetData(typeof(IECObjectVariable), variable);
            data.SetData(DataFormats.UnicodeText, text);
            return data;
        }

        /// <summary>
        /// The lines of the format: the text, the offset, the comment's ID.
        /// </summary>
        public static string Serialize(string varText, string offset, uint commentID)
        {
            return string.Join("\n", varText ?? string.Empty, offset ?? string.Empty, commentID.ToString());
        }

        /// <summary>
        /// Reads the variable's text, offset and comment's ID from dropped data; false when the
        /// data holds no variable text.
        /// </summary>
        public static bool SerializedVarFromDropData(IDataObject data, out string varText, out string offset, out uint commentID)
        {
            varText = string.Empty;
            offset = string.Empty;
            commentID = 0;
            if (data == null || !data.GetDataPresent(DataFormat))
                return false;
            string serialized = data.GetData(DataFormat) as string;
            if (string.IsNullOrEmpty(serialized))
                return false;
            string[] lines = serialized.Split('\n');
            varText = lines[0].Trim();
            if (lines.Length > 1)
                offset = lines[1].Trim();
            if (lines.Length > 2)
                uint.TryParse(lines[2].Trim(), out commentID);
            return !string.IsNullOrEmpty(varText);
        }
    }
}
