using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Xml;

namespace Jalvador.SharedLibrary.TextEditing
{
	public class MPTextAreaFilter : IDisposable
	{
		#region Variabels and Properties
		Dictionary<char, char> _charReplacementFilter;
		private const string s_keyCharacters = "characters";
		private const string s_keyChar = "char";
		private const string s_keyValue = "value";
		private const string s_keyReplacement = "replacement";
		#endregion

		#region Constructor
		public MPTextAreaFilter()
		{
			Update();
		}
		#endregion

		#region IDisposable
		public void Dispose()
		{
			if (_charReplacementFilter != null)
			{
				_charReplacementFilter.Clear();
				_charReplacementFilter = null;
			}
		}
		#endregion

		#region Publics

		static public Dictionary<char, char> Deserialize(string xml)
		{
			try
			{
				var outxmlDoc = new XmlDocument();
				outxmlDoc.LoadXml(xml);
				if (outxmlDoc.DocumentElement == null || outxmlDoc.DocumentElement.Name != s_keyCharacters)
				{
					throw new Exception("Unexpected content.");
				}
				Dictionary<char, char> set = new Dictionary<char, char>();
				foreach (var charNode in outxmlDoc.DocumentElement.ChildNodes.OfType<XmlElement>())
				{
					if (charNode.Name == s_keyChar)
					{
						string key = string.Empty;
						string replacement = string.Empty;
						foreach (var x in charNode.ChildNodes.OfType<XmlElement>())
						{
							if (x.Name == s_keyValue)
							{
								key = x.InnerText;
							}
							if (x.Name == s_keyReplacement)
							{
								replacement = x.InnerText;
							}
						}
						if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(replacement))
						{
							set[key[0]] = replacement[0];
						}
					}
				}
				return set;
			}
			catch (Exception)
			{
#if DEBUG
				Debugger.Break();
#endif
			}
			return null;
		}

		static public string Serialize(Dictionary<char, char> set)
		{
			StringBuilder sb = new StringBuilder(16384);
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Encoding = System.Text.Encoding.Unicode;
			settings.Indent = true;
			settings.ConformanceLevel = ConformanceLevel.Document;
			using (XmlWriter writer = XmlWriter.Create(sb, settings))
			{
				writer.WriteStartDocument();
				writer.WriteStartElement(s_keyCharacters);
				foreach (var key in set.Keys)
				{
					writer.WriteStartElement(s_keyChar);
					writer.WriteElementString(s_keyValue, key.ToString());
					writer.WriteElementString(s_keyReplacement, set[key].ToString());
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
			return sb.ToString();
		}

		public void Update()
		{
			if (_charReplacementFilter == null)
			{
				_charReplacementFilter = new System.Collections.Generic.Dictionary<char, char>();
			}
			_charReplacementFilter.Clear();
			_charReplacementFilter = Deserialize(Properties.EditorSettings.Default.CharReplacementSet);
		}

		public string Filter(string text)
		{
			if (_charReplacementFilter != null && _charReplacementFilter.Any())
			{
				foreach (var oldchar in _charReplacementFilter.Keys)
				{
					text = text.Replace(oldchar, _charReplacementFilter[oldchar]);
				}
			}
			return text;
		}
		#endregion
	}
}
