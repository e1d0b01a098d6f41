/*
 * Shows an image, a text label or both per cell, chosen by using the cell value as an integer
 * index into Images and Labels. _indices is a parallel array of parsed indices, grown in
 * UpdateNumRows and refreshed in the indexer setter, so DrawContent does no parsing. An index of
 * -1 selects no entry.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Jalvador.HMI.Support;

namespace Jalvador.HMI.Controls {
	public	class	TVBDataGridColumnImageWithLabel : TVBDataGridColumnBase {
		private		string[]			_labels;

		[Description("Collection of text labels to be displayed depending on cell value which is used as index to the collection.")]
		public string[] Labels {
			get {
				return _labels;
			}
			set {
				if (_labels != value) {
					_labels = value;
					InvalidateMe();
				}
			}
		}

		private		Bitmap[]			_images;

		[Description("Collection of images to be displayed depending on cell value which is used as index to the collection.")]
		public Bitmap[] Images {
			get {
				return _images;
			}
			set {
				if (_images != value) {
					_images = value;
					InvalidateMe();
				}
			}
		}

		protected	override void UpdateNumRows(int numRows) {
			base.UpdateNumRows(numRows);
			// The base call runs first, so the grown storage already exists when new slots are
			// parsed through this[i]. Only newly added slots are parsed; earlier entries are kept.
			if (numRows > 0) {
				if (_indices == null) {
					_indices = new int[numRows];
					for (int i = 0; i < numRows; i++) {
						_indices[i] = SafeToInt(this[i]);
					}
				}
				else {
					int l = _indices.Length;
					if (l < numRows) {
						int[] newTemp = new int[numRows];
						Array.Copy(_indices, newTemp, l);
						_indices = newTemp;
						for (int i = l; i < numRows; i++) {
							_indices[i] = SafeToInt(this[i]);
						}
					}
				}
			}
		}

		private		int[]				_indices;

		private		static	int			SafeToInt(object value) {
			// Null, the undefined marker and text that Int32.Parse rejects all map to -1. An int
			// is used as is; anything else goes through ToString, so the string "2" gives 2 and
			// "x" gives -1.
			if (value == null || value == TGD.UndefinedValue) {
				return -1;
			}
			if (value is int) {
				return (int)value;
			}
			try {
				string str = value.ToString();
				return Int32.Parse(str);
			} catch(Exception) {
				return -1;
			}
		}

		public override object this[int row] {
			get {
				return base[row];
			}
			set {
				// For non-negative rows, the base setter calls the overridden UpdateNumRows, which
				// grows _indices to row + 1 before the index is stored here.
				base[row] = value;
				_indices[row] = SafeToInt(value);
			}
		}

		public override void DrawContent(int row, int column, ref Rectangle rectCell, ref Rectangle rectClip) {
			TVBDataGrid g = _grid;
			if (g == null) {
				return;
			}
			Bitmap img = null;
			if (_images != null) {
				// The same index selects both the image and the label. An index outside either
				// array's range gives no image or no label.
				int index = _indices[row];
				if (index >= 0 && index < _images.Length) {
					img = _images[index];
				}
			}
			string label = null;
			if (_labels != null) {
				int index = _indices[row];
				if (index >= 0 && index < _labels.Length) {
					label = _labels[index];
				}
			}
			g.DrawImageWithLabel(img, label, ContentAlignment, TVBDataGrid.RenderAreaFromRowAndColumn(row, column), ref rectCell, ref rectClip);
		}
	}
}
