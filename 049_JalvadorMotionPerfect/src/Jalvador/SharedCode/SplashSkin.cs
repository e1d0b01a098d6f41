using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Jalvador.SharedCode
{
	/// <summary>
	/// Encapsulates functionality that mediates between the various images, colors,
	/// and so on needed in splash screens.
	/// </summary>
	class SplashSkin
	{
		#region Constants

		/// <summary>
		/// Entries are stored as key=value joined by NUL characters in one string, which is also
		/// the file format.
		/// </summary>
		private const char SepChar = '\0';
		public const string DefaultFile = "Splash.skin";
		private const string Version = "1.0";
		private const string keyVersion = "Ver";
		public const string keyAppVersion = "appVer";
		public const string keyTextColor = "TextColor";

		#endregion Constants

		#region Fields
		string _skinId;
		private string _data = string.Empty;
		#endregion



		#region Constructors
		/// <summary>
		/// Default constructor creates an empty skin.
		/// </summary>
		public SplashSkin()
		{
			Clear();
		}

		#endregion Constructors

		#region Methods
		/// <summary>
		/// Resets the skin. Empty entries.
		/// </summary>
		/// <returns>
		/// None
		/// </returns>
		public void Clear()
		{
			_data = string.Empty;
			// A cleared skin is never empty; it always holds the version entry.
			Put(keyVersion, Version);
		}

		/// <summary>
		/// Attach the key and value or replace the current value with the parameter.
		/// </summary>
		/// <param name="key"> The key.</param>
		/// <param name="value"> The value.</param>
		/// <returns>
		/// None
		/// </returns>
		public void Put(string key, string value)
		{
			int start, length, valueStart, valueLength;

			if (!GetItemSpan(key, out start, out length, out valueStart, out valueLength))
			{
				start = _data.Length;
				length = 0;
			}

			// A separator goes before the new entry only when it does not start the string and no
			// separator precedes it.
			if (start > 0 && _data[start - 1] != SepChar)
			{
				// Replacing an existing entry keeps its position in the string; new keys go at the
				// end.
				_data = _data.Remove(start, length).Insert(start, string.Format("{0}{1}={2}", SepChar, key, value));
			}
			else
			{
				_data = _data.Remove(start, length).Insert(start, string.Format("{0}={1}", key, value));
			}

			// cache these values
			if (key == "SkinId")
			{
				// Only SkinId is cached; other keys are read back from _data each time.
				_skinId = value;
			}
		}

		/// <summary>Finds where an item is in the serialized collection, if present..</summary>
		/// <param name="key"> The key. </param>
		/// <param name="start"> An output variable to receive the index of the first character of the entry, including the leading separator,  into the _data string. </param>
		/// <param name="length"> An output variable to receive the length of the entry, including the leading separator and the value. </param>
		/// <param name="valueStart"> An output variable to receive the index of the first character of the value, excluding the leading separator,  into the _data string. </param>
		/// <param name="valueLength"> An output variable to receive the length of the value, excluding the leading separator. </param>
		/// <returns> true if the specified item was found. </returns>
		private bool GetItemSpan(string key, out int start, out int length, out int valueStart, out int valueLength)
		{
			int foundIndex = 0;
			// The search restarts after each partial match, so a key that is the tail or prefix of
			// another key is not taken by mistake.
			while (!string.IsNullOrEmpty(key) && _data != null && (foundIndex = _data.IndexOf(key, foundIndex)) >= 0)
			{
				// A real match must start the string or follow a separator, and must be followed
				// directly by '='.
				if (foundIndex == 0 || _data[foundIndex - 1] == SepChar)
				{
					if ((foundIndex + key.Length < _data.Length) &&
						(_data[foundIndex + key.Length] == '='))
					{
						// A value runs to the next NUL or the end, so values must not contain NUL.
						int nextSepIdx = _data.IndexOf(SepChar, foundIndex + key.Length + 1);
						if (nextSepIdx < 0)
						{
							nextSepIdx = _data.Length;
						}
						start = foundIndex;
						length = nextSepIdx - start;
						valueStart = foundIndex + key.Length + 1;
						valueLength = nextSepIdx - valueStart;
						return true;
					}
				}
				// Skipping by the key length avoids finding the same false match again.
				foundIndex += key.Length;
			}
			start = valueStart = -1;
			length = valueLength = 0;
			return false;
		}

		/// <summary>
		/// Returns the value associated with a given key.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns>
		/// The value of the key. Returns empty string if no key found.
		/// </returns>
		public string GetString(string key)
		{
			int start, length, valueStart, valueLength;

			if (GetItemSpan(key, out start, out length, out valueStart, out valueLength))
			{
				return _data.Substring(valueStart, valueLength);
			}
			// A missing key and an empty value both return an empty string.
			return string.Empty;
		}

		/// <summary>
		/// Puts a System.Drawing.Color into the skin, keyed by a key.
		/// </summary>
		/// <param name="key">The key of the color.</param>
		/// <param name="color">System.Drawing.Color.</param>
		/// <returns>
		/// None
		/// </returns>
		public void PutColor(string key, Color color)
		{
			// ToHtml may write a colour name instead of hex for known colours, and it drops alpha.
			Put(key, ColorTranslator.ToHtml(color));
		}

		/// <summary>
		/// Puts a System.Windows.Media.Color into the skin, keyed by a key.
		/// </summary>
		/// <param name="key">The key of the color.</param>
		/// <param name="color">System.Windows.Media.Color.</param>
		/// <returns>
		/// None
		/// </returns>
		public void PutColor(string key, System.Windows.Media.Color color)
		{
			// The WPF string form is #AARRGGBB, which keeps alpha.
			Put(key, color.ToString());
		}

		/// <summary>
		/// Gets a System.Drawing.Color with a given key.
		/// </summary>
		/// <param name="name">The key.</param>
		/// <param name="result">The out parameter in which the color is returned.</param>
		/// <returns>
		/// true if the named color is found in the serialized skin.
		/// </returns>
		public bool GetColor(string name, out Color result)
		{
			// r g b algorithm
			string anHtml = GetString(name);
			if (string.IsNullOrWhiteSpace(anHtml))
			{
				// A missing or unparseable colour yields Transparent and false so callers can fall
				// back.
				result = Color.Transparent;
				return false;
			}
			else
			{
				// this should be an RGB value of the form #FFEEDD
				try
				{

					result = System.Drawing.ColorTranslator.FromHtml(anHtml);
				}
				catch (Exception)
				{
					result = Color.Transparent;
					return false;
				}
				return true;
			}
		}
		#endregion

		#region Properties
		/// <summary>Gets or sets the section identifier.</summary>
		/// <value>The section identifier.</value>
		public string SkinId
		{
			set
			{
				_skinId = value;
				// The cache is updated before Put as well as inside it.
				Put("SkinId", value);
			}
			get
			{
				// An empty cached id triggers a lookup, so an id set to empty is always re-read
				// from the data.
				if (string.IsNullOrEmpty(_skinId))
				{
					_skinId = GetString("SkinId");
				}
				return _skinId;
			}
		}
		#endregion

		#region File IO
		/// <summary>Writes this object to the default file.</summary>
		/// <param name="fileName">Name of the file to write to, or null to use the default</param>
		public void WriteToFile(string fileName = null)
		{
			if (fileName == null)
			{
				fileName = DefaultFile;
			}
			try
			{
				// The current version is stamped into the data on each write.
				Put(SplashSkin.keyVersion, Version);
				// Files live under the per-user local application data folder; write errors are
				// ignored.
				File.WriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), fileName), _data);
			}
			catch (Exception)
			{
			}
		}
		/// <summary>Reads this object from the default file.</summary>
		/// <param name="fileName">Name of the file to read from, or null to use the default</param>
		public void ReadFromFile(string fileName = null)
		{
			if (fileName == null)
			{
				fileName = DefaultFile;
			}
			try
			{
				// The version entry is not checked on read; callers use IsLatestVersion for that.
				this._data = File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), fileName));
				this._skinId = GetString("SkinId");
			}
			catch (Exception)
			{
				// On a failed read the data becomes empty, with no version entry, so
				// IsLatestVersion returns false.
				this._data = string.Empty;
			}
		}

		/// <summary>
		/// Determines whether the object has the latest version of the serialized data.
		/// </summary>
		/// <returns>
		/// bool true if the object has the latest version, false otherwise.
		/// </returns>
		public bool IsLatestVersion()
		{
			return GetString(keyVersion) == Version;
		}
		#endregion File IO
	}
}
