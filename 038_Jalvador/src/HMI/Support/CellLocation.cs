using System;
using System.ComponentModel;
using System.Windows.Forms.Layout;

namespace Jalvador.HMI.Support {
    [TypeConverter("Jalvador.HMI.Support.CellLocationTypeConverter")]
    public struct CellLocation {
        public ushort Row;
        public ushort Column;
        public ushort RowSpan;
        public ushort ColumnSpan;

        public CellLocation(ushort r, ushort c, ushort rs, ushort cs) {
            Row = r;
            Column = c;
            RowSpan = rs;
            ColumnSpan = cs;
        }


        public bool Equals(CellLocation other) {
            return (Row == other.Row) &&
                   (Column == other.Column) &&
                   (ColumnSpan == other.ColumnSpan) &&
                   (RowSpan == other.RowSpan);
        }

        /// <summary>
        /// A zero span in either direction marks the location as empty; ToString then returns null.
        /// </summary>
        public bool isEmpty { get { return RowSpan == 0 || ColumnSpan == 0; } }
        public void setEmpty() { RowSpan = ColumnSpan = 0; }

        /// <summary>
        /// Creates a cell location structure based on a two-four comma
        /// seperated values.
        /// 
        /// Specification:
        /// 
        ///   [x],[y][,[height],[width]];[type];[id];
        ///   
        ///     where
        ///       [x] ::=  Zero based row position.  
        ///       [y] ::=  Zero based column position.
        ///       [height] ::=  Optional number or rows occupied.  Default = 1.
        ///       [width] ::=  Optional number of columns occupied.  Default = 1.
        /// 
        ///       optional space delimits on either fields can also be used.
        ///       
        ///       [type] and [id] are additional fileds used by HMI script.
        /// </summary>
        public static CellLocation FromString(string s) {
            // Null or empty text yields the default location, with both spans zero, which is
            // therefore empty.
            if (string.IsNullOrEmpty(s)) { return new CellLocation(); }

            // Only the text before the first ';' is parsed; any fields after it are ignored here.
            int end = s.IndexOf(';');
            if (end < 0) { end = s.Length; }

            // Commas are the separator if any appear in the position part, otherwise spaces; with
            // spaces, repeated separators give empty items, which are skipped.
            char sep = s.IndexOf(',', 0, end) >= 0 ? ',' : ' ';
            int r = 0, c = 0, rs = 1, cs = 1;
            int n = 0;
            int i = 0;
            string item;
            while ((i = Utilities.NextSubString(s, i, end, sep, false, out item)) >= 0) {
                if (string.IsNullOrEmpty(item)) {
                    if (sep != ' ') {
                        throw new FormatException();
                    } else {
                        continue;
                    }
                }

                int j;
                if (!Serializers.TryParseInt32(item, 0, item.Length, out j)) {
                    throw new FormatException();
                }

                if (n == 0) {
                    r = j;
                } else if (n == 1) {
                    c = j;
                } else if (n == 2) {
                    rs = j;
                } else if (n == 3) {
                    cs = j;
                } else {
                    throw new FormatException();
                }
                n++;
            }

            // Exactly two or four numbers are accepted, e.g. "2,3" gives spans 1,1 and "2,3,4,5"
            // gives spans 4,5.
            if (n != 2 && n != 4) { throw new FormatException(); }

            if (r < 0 || c < 0) { throw new FormatException(); }
            // Negative spans become zero, producing an empty location rather than an error.
            if (rs < 0) { rs = 0; }
            if (cs < 0) { cs = 0; }

            // Values above 65535 are truncated by the ushort casts.
            return new CellLocation((ushort)r, (ushort)c, (ushort)rs, (ushort)cs);
        }

        ///<summary>
        /// Create a comma seperated item containing the
        /// Row, Column, RowSpan, and ColumnSpan as items.
        /// 
        /// if RowSpan or ColumnSpan is zero, then null 
        /// is returned.
        /// </summary>
        public override string ToString() {
            // Spans of 1,1 are written in the short two-number form, so FromString reads the
            // result back the same.
            if (RowSpan == 0 || ColumnSpan == 0) { return null; }
            if (RowSpan == 1 && ColumnSpan == 1) { return string.Format("{0},{1}", Row, Column); }
            return string.Format("{0},{1},{2},{3}", Row, Column, RowSpan, ColumnSpan);
        }

        /// <summary>
        /// Moves the cell inside a rows x columns grid and trims the spans to fit. Example: 5x5
        /// grid, Row 4, RowSpan 3 gives RowSpan 1. A zero grid size leaves a span of 0.
        /// </summary>
        public void Clamp(ushort rows, ushort columns) {
            if(Row >= rows) {
                Row = rows == 0 ? (ushort) 0 : (ushort) (rows - 1);
            }
            if(Column >= columns) {
                Column = columns == 0 ? (ushort) 0 : (ushort) (columns - 1);
            }

            if(RowSpan == 0) { RowSpan = 1; }
            if (Row + RowSpan > rows) { RowSpan = (ushort)(rows - Row); }

            if (ColumnSpan == 0) { ColumnSpan = 1; }
            if (Column + ColumnSpan > columns) { ColumnSpan = (ushort)(columns - Column); }
        }
    }
}
