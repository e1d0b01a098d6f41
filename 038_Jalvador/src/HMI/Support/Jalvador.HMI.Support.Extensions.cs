/*
 * Helpers for callback-driven parsing of one element at a time with a single forward-only
 * IJalvadorXmlReader. ReadXmlNode passes attributes and direct child elements to caller delegates,
 * and their XmlNodeReadResult decides what is skipped. Child delegates can call it again to parse
 * deeper levels. The other helpers move the same shared reader, so each call starts where the
 * previous one stopped.
 */
using System.Windows.Forms;
using System.Xml;
using XmlNodeReadResult = Jalvador.BaseLib.XmlNodeReadResult;


namespace Jalvador.HMI.Support
{
	public static class Extensions
	{
		public delegate XmlNodeReadResult ReadAttributeDelegate(string name, string value);
		public delegate XmlNodeReadResult ReadChildNodeDelegate(IJalvadorXmlReader reader);
		public delegate void ParseTextContentDelegate(string value);

		/// <summary>
		/// Attributes go to attributeParser until it returns Cancel or none remain, and then the
		/// reader returns to the owning element. For an empty element the method returns with the
		/// reader still on it. A null nodeParser skips the whole element. A Parsed result requires
		/// nodeParser to have moved past the child, except an empty child left in place, which is
		/// skipped here.
		/// </summary>
		public static void ReadXmlNode(this IJalvadorXmlReader reader, ReadAttributeDelegate attributeParser, ReadChildNodeDelegate nodeParser, ParseTextContentDelegate textContentParser = null)
		{
			if (attributeParser != null)
			{
				if (reader.MoveToFirstAttribute())
				{
					while (attributeParser(reader.Name, reader.Value) != XmlNodeReadResult.Cancel)
					{
						if (!reader.MoveToNextAttribute())
						{
							break;
						}
					}
				}
			}
			if (reader.NodeType != XmlNodeType.Element)
			{
				reader.MoveToContent();
			}
			if (reader.IsEmptyElement)
			{
				return;
			}
			if (nodeParser == null)
			{
				reader.Skip();
				return;
			}
			// The element's name and depth identify its own end tag. The loop also stops once the
			// reader rises above that depth.
			bool skipRemaining = false;
			string name = reader.Name;
			int depth = reader.Depth;
			bool ok = reader.Read();
			while (ok && depth <= reader.Depth)
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					// read children nodes
					if (skipRemaining)
					{
						reader.Skip();
						continue;
					}
					bool isEmpty = reader.IsEmptyElement;
					XmlNodeReadResult res = nodeParser(reader);
					switch (res)
					{
						case XmlNodeReadResult.Parsed:
							if (isEmpty && reader.IsEmptyElement)
							{
								reader.Skip();
							}
							continue;
						case XmlNodeReadResult.Unknown:
							reader.Skip();
							continue;
						case XmlNodeReadResult.Cancel:
							// After Cancel, later sibling elements are skipped unread, so the end
							// tag is still reached and consumed.
							skipRemaining = true;
							continue;
					}
				}
				else if (reader.NodeType == XmlNodeType.EndElement && name == reader.Name && reader.Depth == depth)
				{
					reader.Read();
					return;
				}
				else if (reader.NodeType == XmlNodeType.Text && textContentParser != null)
				{
					// Only the first text node is passed on. The reader advances one node past it
					// and the method returns without seeking the end tag.
					textContentParser(reader.Value);
					reader.Read();
					return;
				}
				// Nodes deeper than a direct child are skipped whole.
				if (reader.Depth > (depth + 1))
				{
					reader.Skip();
				}
				else
				{
					ok = reader.Read();
				}
			}
		}

		/// <summary>
		/// Returns true with the reader on the first direct child whose name matches ordinally,
		/// skipping other children. Otherwise the reader ends just past the element and false is
		/// returned.
		/// </summary>
		public static bool MoveToChildNode(IJalvadorXmlReader reader, string elementName)
		{
			if (reader.NodeType != XmlNodeType.Element)
			{
				reader.MoveToContent();
			}
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return false;
			}
			string name = reader.Name;
			int depth = reader.Depth;
			bool ok = reader.Read();
			while (ok && depth <= reader.Depth)
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (string.CompareOrdinal(reader.Name, elementName) == 0)
					{
						return true;
					}
					reader.Skip();
				}
				else if (reader.NodeType == XmlNodeType.EndElement && name == reader.Name && reader.Depth == depth)
				{
					// failed
					reader.Read();
					return false;
				}
				else
				{
					if (reader.Depth > (depth + 1))
					{
						reader.Skip();
					}
					else
					{
						ok = reader.Read();
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Leaves the reader on the end tag rather than past it. Returns true at once if the reader
		/// is already on any end tag.
		/// </summary>
		public static bool MoveToEndElement(IJalvadorXmlReader reader, string elementName, int depth)
		{
			if (depth > reader.Depth)
			{
				return false;
			}
			if (reader.NodeType == XmlNodeType.EndElement)
			{
				return true;
			}
			bool ok = reader.Read();
			while (ok && depth <= reader.Depth)
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					reader.Skip();
				}
				else if (reader.NodeType == XmlNodeType.EndElement && elementName == reader.Name && reader.Depth == depth)
				{
					return true;
				}
				else
				{
					if (reader.Depth > (depth + 1))
					{
						reader.Skip();
					}
					else
					{
						ok = reader.Read();
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the value only when the next node is text, advancing one node further; otherwise
		/// null, with the reader on the node it read.
		/// </summary>
		public static string ReadXmlNodeText(IJalvadorXmlReader reader)
		{
			if (!reader.Read())
			{
				return null;
			}
			if (reader.NodeType == XmlNodeType.Text)
			{
				string res = reader.Value;
				// move to end element
				reader.Read();
				return res;
			}
			return null;
		}

		/// <summary>
		/// -1 means the reader offers no line information.
		/// </summary>
		public static int GetLineNumber(this IJalvadorXmlReader r)
		{
			var lineInfo = r as IXmlLineInfo;
			if (lineInfo == null)
			{
				return -1;
			}
			return lineInfo.LineNumber;
		}
	}
}
