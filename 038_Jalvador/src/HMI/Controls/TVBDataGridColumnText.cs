/*
 * Draws each cell's value as formatted text, using FormatType, FormatNumDP and the grid's culture.
 * Formatted strings are cached in _formattedValues, an array aligned with the rows that grows
 * along with the value storage. A null slot means the value is not yet formatted. Writing a cell
 * clears that row's slot, and changing the format clears all slots before the column is repainted.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using Jalvador.HMI.Support;


namespace Jalvador.HMI.Controls {
	public	class	TVBDataGridColumnText : TVBDataGridColumnBase {
		private		int					_formatNumDP;
		private		TVBTextFormat		_formatType;
		private		string[]			_formattedValues;

		[Description("Number of decimal places to display. Only relevant for numeric formats.")]
		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public int FormatNumDP {
			get {
				return _formatNumDP;
			}
			set {
				// There is no equality check: every assignment clears all cached strings and
				// repaints the column.
				_formatNumDP = value;
				InvalidateFormattedValues();
			}
		}

		[Browsable(true)]
		[Description("Format Type.")]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public TVBTextFormat FormatType {
			get	{
				return _formatType;
			}
			set {
				_formatType = value;
				InvalidateFormattedValues();
			}
		}

		private	void InvalidateFormattedValues() {
			if(_formattedValues != null) {
				for (int i = 0; i < _formattedValues.Length; i++) {
					_formattedValues[i] = null;
				}
			}
			InvalidateMe();
		}

		protected	override void UpdateNumRows(int numRows) {
			base.UpdateNumRows(numRows);
			if (numRows > 0) {
				if (_formattedValues == null) {
					_formattedValues = new string[numRows];
				}
				else {
					int l = _formattedValues.Length;
					if (l < numRows) {
						string[] newTemp = new string[numRows];
						Array.Copy(_formattedValues, newTemp, l);
						_formattedValues = newTemp;
					}
				}
			}
		}

		public override object this[int row] {
			get {
				return base[row];
			}
			set {
				base[row] = value;
				string[] temp = _formattedValues;
				// Clears only the cached text for the written row, so the next draw formats it
				// from the new value.
				if (temp != null && row >= 0 && row < temp.Length) {
					temp[row] = null;
				}
			}
		}

		public	override void DrawContent(int row, int column, ref Rectangle rectCell, ref Rectangle rectClip) {
			DrawTextCore(row, column, ref rectCell, ref rectClip, true);
		}

		/// <summary>
		/// Protected, and the caller chooses fillBackground; DrawContent passes true.
		/// </summary>
		protected	void DrawTextCore(int row, int column, ref Rectangle rectCell, ref Rectangle rectClip,
			bool fillBackground) {
			TVBDataGrid g = _grid;
			if (g == null) {
				return;
			}
			string value = _formattedValues[row];
			if (value == null) {
				// Null and undefined values are drawn as an empty string and are not cached, so
				// they are checked again on every draw. Other values are formatted once and
				// stored.
				object temp = base[row];
				if (temp != null && temp != TGD.UndefinedValue) {
					TVBTextFormatter.FormatResult fr;
					value = TVBTextFormatter.CheckFormat(temp.ToString(), _formatType, _formatNumDP, 0.0, 0.0, true, _grid.CultureInfo, out fr);
					_formattedValues[row] = value;
				}
			}
			g.DrawString(value ?? String.Empty, ContentAlignment, fillBackground, TVBDataGrid.RenderAreaFromRowAndColumn(row, column), ref rectCell, ref rectClip);
		}
	}
}
