/*
 * Reads and writes keyboard layout definitions stored as XML. The root "layouts" holds render
 * parameters and "layout" elements, and each layout holds "keys" rows. LayoutSet.LoadFrom walks
 * the root, adds render parameters to a shared dictionary, and hands each layout to
 * LayoutDef.FromXml. FromXml parses gap and margin attributes, the name, and its rows, and
 * collects every locale it sees. It drops layouts whose locale matches no entry of the filter. The
 * locale is the text after the last '.' in a layout name. SaveToFile writes the same structure
 * back, leaving out zero gaps and zero margins, so these read back as defaults.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

using System.Xml.Xsl;
using System.Reflection;
using System;

using Jalvador.HMI.Support;
using Jalvador.HMI.Controls;
using System.Text;
using Jalvador.HMI.Controls.Rendering;
using XmlNodeReadResult = Jalvador.BaseLib.XmlNodeReadResult;

namespace Jalvador.HMI.Controls
{
	/// <summary>Container class for one or more layout definitions.</summary>
	public class LayoutSet
	{
		/// <summary>
		/// Layouts that passed the locale filter, kept in file order.
		/// </summary>
		internal List<LayoutDef> Layouts = new List<LayoutDef>();
		internal RenderParamDictionary RenderParams;
		/// <summary>
		/// Every locale found in layout names, including those of filtered-out layouts; a newly
		/// seen locale is inserted at the front.
		/// </summary>
		protected List<string> _allLocales = new List<string>();
		private string _defaultLocale;	// first locale of the filter used when loading

		public LayoutSet()
		{
		}

		/// <summary>Construct a LayoutSet from a file on disk.</summary>
		public LayoutSet(string fileName, string[] localeFilter)
		{
			LoadFrom(fileName, localeFilter);
		}

		public void Clear()
		{
			this.Layouts.Clear();
			this._allLocales.Clear();
			this._defaultLocale = null;
		}

		/// <summary>
		/// Any earlier layouts and locales are cleared first, and an exception is thrown if the
		/// root element is not "layouts". Elements not handled by the delegate return Unknown and
		/// are left to ReadXmlNode.
		/// </summary>
		public void LoadFrom(string fileName, string[] localeFilter)
		{
			Clear();
			using (IJalvadorXmlReader reader = new XmlTGDReader(fileName))
			{
				if (!reader.Name.Equals(s_keyLayouts, StringComparison.Ordinal))
					throw new System.ApplicationException("Missing content: " + s_keyLayouts);

				Extensions.ReadXmlNode(reader, null,
					delegate(IJalvadorXmlReader r)
					{
						switch (r.Name)
						{
							case RenderParameters.s_keyRender:
								// Create rendering params if it doesn't already exist
								if (RenderParams == null)
									RenderParams = new RenderParamDictionary();
								RenderParams.Add(RenderParameters.FromXml(r));
								break;

							case LayoutDef.s_keyLayout:
								// FromXml returns null for a layout whose locale is rejected by
								// the filter, and that layout is not added.
								LayoutDef l = LayoutDef.FromXml(r, localeFilter, _allLocales);
								if (l != null)
									this.Layouts.Add(l);
								break;

							default:
								return XmlNodeReadResult.Unknown;
						}
						return XmlNodeReadResult.Parsed;
					}
				, null);
			}

			// Set only after a successful load, so DefaultLocale is the first filter entry, or
			// null when there is no filter.
			_defaultLocale = localeFilter!=null && localeFilter.Length>0 ? localeFilter[0] : null;
		}

		public void SaveToFile(string fileName)
		{
			// FileMode.Create replaces any existing file.
			using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite))
			using (XmlTextWriter xw = new XmlTextWriter(fs, System.Text.Encoding.UTF8))
			{
				xw.Formatting = Formatting.Indented;
				xw.Indentation = 4;
				xw.WriteStartDocument();
				xw.WriteStartElement(s_keyLayouts);
				if (RenderParams != null)
				{
					foreach (RenderParameters item in RenderParams.Params)
						item.SaveToXml(xw);
				}
				foreach (LayoutDef l in this.Layouts)
					l.SaveToXml(xw);
				xw.WriteEndElement();
				xw.WriteEndDocument();
			}
		}

		public IList<string> GetLocales()
		{
			return _allLocales.AsReadOnly();
		}
		public String DefaultLocale
		{
			get { return _defaultLocale; }
		}

		private const string s_keyLayouts = "layouts";
	}

	/// <summary>Defines a layout definition.</summary>
	internal class LayoutDef
	{
		/// <summary>
		/// One row of keys; Keys is shared with the caller's list rather than copied.
		/// </summary>
		public class Row
		{
			public const string s_keyKeys = "keys";
			public readonly List<KeyDef> Keys;

			public Row(List<KeyDef> keys)
			{
				this.Keys = keys;
			}

			/// <summary>
			/// Returns null when the element holds no "key" children, so empty rows are not kept.
			/// </summary>
			public static LayoutDef.Row FromXml(IJalvadorXmlReader reader)
			{
				List<KeyDef> keys = null;

				Extensions.ReadXmlNode(reader, null, 
					delegate(IJalvadorXmlReader r) {
						switch(r.Name)
						{
							case "key":
							{
								if (keys == null)
									keys = new List<KeyDef>();
								KeyDef k = KeyDef.FromXml(reader);
								keys.Add(k);
								break;
							}
							default:
								return XmlNodeReadResult.Unknown;
						}
						return XmlNodeReadResult.Parsed;
					}
				, null);	// end ReaderXmlNode

				if (keys == null)
					return null;

				return new Row(keys);
			}

			public void SaveToXml(XmlWriter sw)
			{
				sw.WriteStartElement(s_keyKeys);

				if (this.Keys != null)
				{
					foreach (KeyDef k in Keys)
						k.SaveToXml(sw);
				}

				sw.WriteEndElement();	// keys
			}

		}

		private const char s_subLocaleSep = '-';

		public const string		s_keyLayout				= "layout";
		private const string s_keyName					= "name";
		private const string s_keyMargin				= "margin";
		private const string s_keyBtnVGap				= "vgap";
		private const string s_keyBtnHGap				= "hgap";
		private const string s_keyTwinWithEnter			= "twinWithEnter";

		public const char LocaleSeparator = '.';	// Dot.
		public const char CultureSeparator = '-';	// hyphen

		public readonly int[]	Margin;
		public readonly int		BtnVGap;
		public readonly int		BtnHGap;
		public readonly Row[] Rows;
		public readonly string Name;
		public readonly string Locale;
		public readonly string TwinWithEnter;

		internal RenderParamDictionary	RenderParams;

		/// <summary>
		/// True when any key's first string command is "{ENTER}" in any letter case. It scans every
		/// row.
		/// </summary>
		public bool HasEnter
		{
			get
			{
				foreach (Row r in this.Rows)
				{
					foreach (KeyDef k in r.Keys)
					{
						string o = KeyDef.GetFirstStringCmd(k.Cmd);
						if ("{ENTER}".Equals(o, StringComparison.OrdinalIgnoreCase))
							return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Locale is taken from name, so name must not be null.
		/// </summary>
		public LayoutDef(string name, Row[] rows, int[] margin, int btnHGap, int btnVGap, string twinWithEnter, RenderParamDictionary rp)
		{
			this.Name = name;
			this.Rows = rows;
			this.Margin = margin;
			this.BtnVGap = btnVGap;
			this.BtnHGap = btnHGap;
			this.RenderParams = rp;
			this.Locale = LocaleFromName(name);
			this.TwinWithEnter = twinWithEnter;
		}

		/// <summary>
		/// Asymmetric: locale1 may be a prefix of locale2 followed by '-'. For example, "en"
		/// matches "en-US", but "en-US" does not match "en", and "en" does not match "eng". Both
		/// null count as a match, and one null does not.
		/// </summary>
		public static bool MatchLocale(string locale1, string locale2)
		{
			if (locale1 == null || locale2 == null)
				return locale1 == locale2;

			if (locale1.Length == locale2.Length)
				return string.Compare(locale1, locale2, StringComparison.OrdinalIgnoreCase) == 0;

			// Equal lengths were handled above. When locale1 is longer, this comparison fails, so
			// the index below is in range.
			if (string.Compare(locale1, 0, locale2, 0, locale1.Length, StringComparison.OrdinalIgnoreCase) != 0)
				return false;

			// Also match sub-locales - e.g: en == en-US.
			return locale2[locale1.Length] == s_subLocaleSep;
		}

		/// <summary>
		/// Returns null when the layout's locale matches no filter entry. A null filter accepts
		/// every layout, and so does a name with no locale. Gaps left out of the file stay 0, and
		/// margin stays null.
		/// </summary>
		public static LayoutDef FromXml(IJalvadorXmlReader reader, string[] localeFilter, List<string> allLocales)
		{
			int btnVGap=0, btnHGap=0;
			int[] margin=null;
			bool skip=false;
			List<Row> rows = null;
			string name=null;
			string twinWithEnter=null;
			string locale=null;
			RenderParamDictionary renderParams = null;
			
			Extensions.ReadXmlNode(reader, 
				delegate(string n, string v) {	//attr
					switch (n)
					{
						case s_keyMargin:
							margin = new int[4];
							// ParseMargin fills the array in place.
							ParseMargin(v, margin);
							break;
						case s_keyBtnVGap:
							btnVGap = int.Parse(v);
							break;
						case s_keyBtnHGap:
							btnHGap = int.Parse(v);
							break;
						case s_keyTwinWithEnter:
							twinWithEnter = v;
							break;
						default:
							return XmlNodeReadResult.Unknown;
					}
					return XmlNodeReadResult.Parsed;
				}, 
				delegate(IJalvadorXmlReader r) {	//Child nodes
					// Once skip is set, any further child is cancelled, so the rest of the layout
					// is not parsed.
					if (skip)
						return XmlNodeReadResult.Cancel;

					switch(r.Name)
					{
						case RenderParameters.s_keyRender:
						{
							// Create rendering params if it doesn't already exist
							if (renderParams == null)
								renderParams = new RenderParamDictionary();
							renderParams.Add(RenderParameters.FromXml(r));
							break;
						}
						case s_keyName:
						{
							name = r.ReadString();
							locale = LocaleFromName(name);
							if (!string.IsNullOrEmpty(locale))
							{
								bool found=false;
								foreach (string str in allLocales)
								{
									if (string.Compare(str,locale,StringComparison.OrdinalIgnoreCase)==0)
									{
										found = true;
										break;
									}
								}
								// Compared without regard to case, so each locale is listed once.
								if (!found)
									allLocales.Insert(0, locale);	// get generic default locales at the end

								if (localeFilter != null)
								{
									bool match = false;
									foreach (string item in localeFilter)
									{
										// The filter entry is passed first, so a filter of "en"
										// also accepts layouts for "en-US".
										if (MatchLocale(item,locale))
										{
											match = true;
											break;
										}
									}
									if (!match)
									{
										skip = true;
										return XmlNodeReadResult.Cancel;
									}
								}
							}
							break;
						}
						case "keys":
						{
							if (rows==null)
								rows = new List<Row>(5);

							Row newRow = Row.FromXml(r);
							if (newRow!=null)
								rows.Add(newRow);
							break;
						}
						default:
							return XmlNodeReadResult.Unknown;
					}
					return XmlNodeReadResult.Parsed;
				},
				null);
			
			if (skip)
				return null;

			return new LayoutDef(name, rows.ToArray(), margin, btnHGap, btnVGap, twinWithEnter, renderParams);
		}

		/// <summary>
		/// A single value sets all four sides. With commas, the first value also fills index 2 and
		/// the second fills index 3, and later values overwrite them. So "5,10" gives {5,10,5,10},
		/// and "1,2,3,4" gives {1,2,3,4}.
		/// </summary>
		private static int[] ParseMargin(string value, int[] result)
		{
			int comma = value.IndexOf(',');
			if (comma < 0)
			{
				result[0] = result[1] = result[2] = result[3] = int.Parse(value);
			}
			else
			{
				string[] split = value.Split(',');
				for (int i=0;i<split.Length; i++)
				{
					result[i] = int.Parse(split[i]);
					if (i == 0)
						result[2] = result[0];
					else if (i == 1)
						result[3] = result[1];
				}
			}
			return result;
		}

		/// <summary>
		/// Reverses ParseMargin into its shortest form: {5,10,5,10} gives "5,10", {3,3,3,3} gives
		/// "3", and {1,2,3,4} stays in full. All zeros give null, so the attribute is left out.
		/// </summary>
		private string MarginToString(int[] margin)
		{
			if (margin == null || margin.Length < 4)
				return null;

			if (margin[0]!=margin[2] || margin[1]!=margin[3])
				return string.Format("{0},{1},{2},{3}", margin[0], margin[1], margin[2], margin[3]);
			else
			{
				if (margin[0] == margin[1])
				{
					if (margin[0] == 0)
						return null;
					return margin[0].ToString();
				}
				else
					return string.Format("{0},{1}", margin[0], margin[1]);
			}
		}

		/// <summary>
		/// Attributes are written before the name element, because an XmlWriter cannot add
		/// attributes once child content has started.
		/// </summary>
		public void SaveToXml(XmlWriter sw)
		{
			sw.WriteStartElement(s_keyLayout);
			if (BtnVGap!=0)
				sw.WriteAttributeString(s_keyBtnVGap, BtnVGap.ToString());
			if (BtnHGap!=0)
				sw.WriteAttributeString(s_keyBtnHGap, BtnHGap.ToString());
			string m = MarginToString(Margin);
			if (!string.IsNullOrEmpty(m))
				sw.WriteAttributeString(s_keyMargin, m);
			sw.WriteElementString(s_keyName, Name);

			if (RenderParams != null)
			{
				foreach (RenderParameters item in RenderParams.Params)
					item.SaveToXml(sw);
			}
			if (Rows != null)
			{
				foreach (Row item in Rows)
					item.SaveToXml(sw);
			}

			sw.WriteEndElement();	// layout
		}

		/// <summary>
		/// The last '.' splits off the locale, and a dot at position 0 is ignored. For example,
		/// "qwerty.en-US" gives "en-US", and "qwerty" gives null.
		/// </summary>
		internal static string LocaleFromName(string name)
		{
			int idx = name.LastIndexOf(LocaleSeparator);
			if (idx>0)
				return name.Substring(idx + 1);
			return null;
		}
		/// <summary>
		/// Splits at the last '-', so "qwerty.en-US" gives "US".
		/// </summary>
		internal static string CultureFromName(string name)
		{
			int idx = name.LastIndexOf(CultureSeparator);
			if (idx>0)
				return name.Substring(idx + 1);
			return null;
		}
		/// <summary>
		/// Keeps everything before the last '.', so "qwerty.en-US" gives "qwerty". Null or empty
		/// input is returned unchanged.
		/// </summary>
		internal static string NameWithoutLocale(string name)
		{
			if (string.IsNullOrEmpty(name))
				return name;
			
			int idx = name.LastIndexOf(LocaleSeparator);
			if (idx>0)
				return name.Substring(0,idx);
			return name;
		}
	}
}
