/*
 * Builds a paste payload from an XML element: a "components" child becomes a component descriptor
 * list, and the "style" elements under a "styles" child become a style list. Other children are
 * ignored.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Jalvador.TGDLib;
using static Jalvador.TGDLib.TGDData;

namespace Jalvador.HMIComponents.Editor
{
	public class PasteData
	{
		public ComponentDescriptorList Components { get; set; }
		public List<Style> ExternalStyles { get; set; }

		public static PasteData FromXmlElement(XmlElement node)
		{
			ComponentDescriptorList components = null;
			List<Style> externalStyles = null;

			// If a child name appears twice, the later one replaces the earlier list. A missing
			// child leaves its property null rather than empty.
			foreach (var child in node.ChildNodes.OfType<XmlElement>())
			{
				switch (child.Name)
				{
					case "components":
						components = new ComponentDescriptorList();
						components.ReadFromXML(child, null);
						break;

					case "styles":
						externalStyles = new List<Style>();
						foreach (var element in child.ChildNodes.OfType<XmlElement>())
						{
							if (element.Name == "style")
							{
								var otherStyle = new Style();
								otherStyle.ReadFromXML(element, null);
								externalStyles.Add(otherStyle);
							}
						}
						break;

					default:
						break;
				}
			}

			return new PasteData()
			{
				Components = components,
				ExternalStyles = externalStyles
			};
		}
	}
}
