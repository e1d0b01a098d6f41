/*
 * Converts a list of component descriptors to and from a "components" XML element, passing each
 * entry to the descriptor's own write and read methods. Writing can be limited by a filter set,
 * and reading replaces the list contents.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Jalvador.TGDLib
{
	public class ComponentDescriptorList : List<ComponentDescriptor>
    {
        
        public const String _keyComponents = "components";

        public void WriteToXML(IXmlWriter writer
                              , Version compatibility
                              , HashSet<Object> filter = null)
        {
            // <components>
            //  <component .... see component descriptor >
            // </components>
            writer.WriteStartElement(_keyComponents);
            foreach (ComponentDescriptor descriptor in this)
            {
                // A null filter writes every descriptor. Otherwise only descriptors in the set are
                // written, and the filter is passed down so nested content is filtered the same
                // way.
                if (filter==null || filter.Contains(descriptor))
                {
                    descriptor.WriteToXML(writer, compatibility, true, filter);
                }
            }
            writer.WriteEndElement(); //_keyComponents
        }

        public void ReadFromXML(XmlElement element
                               , TGDLib.TGDData.UknownXmlNodeHandler issueReport )
        {
            // Clearing first makes reading replace the list rather than append to it.
            Clear();
            foreach (XmlNode childNode in element.ChildNodes)
            {
                if (childNode.Name == "component" 
                    && childNode.NodeType == XmlNodeType.Element)
                {
                    ComponentDescriptor descriptor = new ComponentDescriptor();
                    descriptor.ReadFromXML(childNode as XmlElement, issueReport);
                    Add(descriptor);
                }
                else if (issueReport != null
                         && childNode.NodeType != XmlNodeType.Comment)
                {
                    issueReport(childNode, element.Name);
                }
            }
        }
    }

}
