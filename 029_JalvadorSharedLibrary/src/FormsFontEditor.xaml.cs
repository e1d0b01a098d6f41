using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using XMath = System.Math;
using System.Runtime.CompilerServices;

namespace Jalvador.SharedLibrary
{
	public partial class FormsFontEditor : UserControl, INotifyPropertyChanged
	{
		#region INotifyPropertyChanged Members

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when a property has changed.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var pc = PropertyChanged;
            if (pc != null)
                pc(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion INotifyPropertyChanged Members

		/// <summary>
		/// Gets a collection of sizes to display.
		/// </summary>
		public IEnumerable<float> Sizes
		{
			get { return _sizes; }
		}

		List<float> _sizes = new List<float>();
		int _minFontSizeDisplay = 6;
		int _maxFontSizeDisplay = 26;

		/// <summary>
		/// The step grows with the base-4 log of the distance from the minimum. The first entry is
		/// always the minimum, and the maximum is never listed. Example with 6 and 26: after 6 come
		/// 7, 8, 9 and 10 in steps of 1, then 12, 14 and on in steps of 2. A minimum that is not
		/// below the maximum gives an empty list.
		/// </summary>
		private void UpdateSizeList()
		{
			_sizes = new List<float>();
			for (int i = _minFontSizeDisplay; i < _maxFontSizeDisplay; )
			{
				int interval = (int)XMath.Log(i - _minFontSizeDisplay, 4);
				_sizes.Add(i);
				i += interval < 1 ? 1 : interval * 2;
			}
			// A new list instance is filled before "Sizes" is announced.
			NotifyPropertyChanged("Sizes");
		}

		/// <summary>
		/// Gets or sets the minimal displayed font size.
		/// </summary>
		public int MinFontSizeDisplay
		{
			get { return _minFontSizeDisplay; }
			set
			{
				if (_minFontSizeDisplay != value)
				{
					_minFontSizeDisplay = value;
					NotifyPropertyChanged("MinFontSizeDisplay");
					UpdateSizeList();
				}
			}
		}

		/// <summary>
		/// Gets or sets the maximum displayed font size.
		/// </summary>
		public int MaxFontSizeDisplay
		{
			get { return _maxFontSizeDisplay; }
			set
			{
				if (_maxFontSizeDisplay != value)
				{
					_maxFontSizeDisplay = value;
					NotifyPropertyChanged("MaxFontSizeDisplay");
					UpdateSizeList();
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Jalvador.SharedLibrary.FormsFontEditor"></see> class.
		/// </summary>
		public FormsFontEditor()
		{
			this.InitializeComponent();
			// Builds the default list, since the field initializers leave it empty.
			UpdateSizeList();
		}
	}
}
