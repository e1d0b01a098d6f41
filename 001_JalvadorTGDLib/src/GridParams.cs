using System;
using System.Globalization;
using System.Linq;

namespace Jalvador.TGDLib
{
    /// <summary>
    /// The design's text of a GridLayout property: "rows;columns", each a comma separated list of
    /// tracks. A track is a size in pixels, empty for automatic size, or a weight "*", "N*" or
    /// "*N". Used to scale the fixed sizes when a page is resized.
    /// </summary>
    public class GridParams
    {
        private enum TrackKind { Auto, Fixed, Weighted }

        private struct Track
        {
            public TrackKind Kind;
            public int Value;

            public override string ToString()
            {
                switch (Kind)
                {
                    case TrackKind.Fixed:
                        return Value.ToString(CultureInfo.InvariantCulture);
                    case TrackKind.Weighted:
                        return Value == 1 ? "*" : Value.ToString(CultureInfo.InvariantCulture) + "*";
                    default:
                        return String.Empty;
                }
            }
        }

        private Track[] _rows;
        private Track[] _columns;

        private static bool TryParseTrack(string text, out Track track)
        {
            track = new Track();
            text = text.Trim();
            if (text.Length == 0)
                return true;
            int value;
            if (Int32.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                track.Kind = TrackKind.Fixed;
                track.Value = value;
                return true;
            }
            int star = text.IndexOf('*');
            if (star < 0 || text.IndexOf('*', star + 1) >= 0)
                return false;
            string weight = (text.Substring(0, star) + text.Substring(star + 1)).Trim();
            // Digits on both sides of the star ("2*3") are no weight.
            if (star > 0 && star < text.Length - 1)
                return false;
            track.Kind = TrackKind.Weighted;
            track.Value = 1;
            return weight.Length == 0 || (Int32.TryParse(weight, NumberStyles.Integer, CultureInfo.InvariantCulture, out track.Value)
                && (track.Value = Math.Abs(track.Value)) > 0);
        }

        private static Track[] ParseList(string list)
        {
            string[] items = list.Split(',');
            Track[] tracks = new Track[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                if (!TryParseTrack(items[i], out tracks[i]))
                    return null;
            }
            return tracks;
        }

        /// <summary>
        /// Null when the text has no ';' or either list holds a track that does not parse. Text
        /// after a second ';' is ignored.
        /// </summary>
        public static GridParams FromString(string str)
        {
            string[] parts = str.Split(';');
            if (parts.Length < 2)
                return null;
            GridParams p = new GridParams { _rows = ParseList(parts[0]), _columns = ParseList(parts[1]) };
            if (p._rows == null || p._columns == null)
                return null;
            return p;
        }

        /// <summary>
        /// Fixed row heights scale with scaleY and fixed column widths with scaleX; automatic and
        /// weighted tracks stay.
        /// </summary>
        public void Scale(float scaleX, float scaleY)
        {
            for (int i = 0; i < _rows.Length; i++)
            {
                if (_rows[i].Kind == TrackKind.Fixed)
                    _rows[i].Value = (int)Math.Round(_rows[i].Value * scaleY);
            }
            for (int i = 0; i < _columns.Length; i++)
            {
                if (_columns[i].Kind == TrackKind.Fixed)
                    _columns[i].Value = (int)Math.Round(_columns[i].Value * scaleX);
            }
        }

        public override string ToString()
        {
            return String.Join(",", _rows.Select(t => t.ToString())) + ";" + String.Join(",", _columns.Select(t => t.ToString()));
        }
    }
}
