using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using Jalvador.BaseLib;
using Jalvador.HMI.Support;
using Jalvador.TGDLib;
using Xunit;

namespace TGDLib.Tests
{
    public class BinaryTGDTests
    {
        private static IJalvadorXmlReader OpenClientReader(string typeName, params object[] args)
        {
            Type type = typeof(IJalvadorXmlReader).Assembly.GetType("Jalvador.HMI.Support." + typeName, true);
            return (IJalvadorXmlReader)Activator.CreateInstance(type, args);
        }

        private static List<string> Walk(IJalvadorXmlReader r)
        {
            var nodes = new List<string>();
            do
            {
                switch (r.NodeType)
                {
                    case XmlNodeType.Element:
                        string element = r.Depth + "<" + r.Name + (r.IsEmptyElement ? "/" : "");
                        var attributes = new List<string>();
                        if (r.MoveToFirstAttribute())
                        {
                            do attributes.Add(r.Name + "=" + r.Value); while (r.MoveToNextAttribute());
                            r.MoveToContent();
                        }
                        attributes.Sort(StringComparer.Ordinal);
                        nodes.Add(element + " " + string.Join(" ", attributes));
                        break;
                    case XmlNodeType.Text:
                        nodes.Add(r.Depth + ":" + r.Value);
                        break;
                    case XmlNodeType.EndElement:
                        nodes.Add(r.Depth + "</" + r.Name);
                        break;
                }
            } while (r.Read());
            return nodes;
        }

        [Fact]
        public void BinaryTgdReadsBackThroughTheClientsReaderAsTheXmlDoes()
        {
            var page = new TGDData { Compatibility = TGDData.Compatibility_Panels };
            page.Size = new Size(640, 480);
            page.Styles.Add(new TGDData.Style { Name = "Plain" });
            var label = new ComponentDescriptor { Name = "Label1", ControlType = "Jalvador.HMI.Controls.TVBLabel" };
            var text = new ComponentDescriptor.Property { Name = "Text", PropertyType = "System.String", Value = new SimpleValueHolder("Größe") };
            text.Binding._mcSource = "VR(3)";
            label.Properties.Add(text);
            page.Components.Add(label);

            string xml = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tgd");
            string bin = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".btgd");
            try
            {
                page.Save(xml);
                page.Save(bin, binary: true);

                List<string> fromXml, fromBin;
                using (var r = OpenClientReader("XmlTGDReader", xml))
                    fromXml = Walk(r);
                using (var r = OpenClientReader("BinTGDReader", bin, -1))
                    fromBin = Walk(r);
                Assert.Contains("6:Größe", fromBin);
                Assert.Equal(fromXml, fromBin);

                // Read as the client reads a page: known children by name, the rest skipped.
                string width = null, height = null;
                using (var r = OpenClientReader("BinTGDReader", bin, -1))
                {
                    Assert.Equal("TGD", r.Name);
                    r.ReadXmlNode(null, root =>
                    {
                        if (root.Name != "form")
                            return XmlNodeReadResult.Unknown;
                        root.ReadXmlNode(null, form =>
                        {
                            if (form.Name == "width") width = form.ReadString();
                            else if (form.Name == "height") height = form.ReadString();
                            else return XmlNodeReadResult.Unknown;
                            return XmlNodeReadResult.Parsed;
                        });
                        return XmlNodeReadResult.Parsed;
                    });
                }
                Assert.Equal("640", width);
                Assert.Equal("480", height);
            }
            finally
            {
                File.Delete(xml);
                File.Delete(bin);
            }
        }

        [Fact]
        public void TextWithSpacesIsWrittenAsAValueAndAsABinaryPage()
        {
            var label = new ComponentDescriptor { Name = "Label1", ControlType = "Jalvador.HMI.Controls.TVBLabel" };
            label.Properties.Add(new ComponentDescriptor.Property { Name = "Text", PropertyType = "System.String", Value = new SimpleValueHolder("Motor on") });
            Assert.Contains("xml:space=\"preserve\">Motor on<", Jalvador.TGDLib.Serializers.SerializeValueHolder(new ComponentValueHolder(label)));

            var page = new TGDData { Compatibility = TGDData.Compatibility_Panels };
            page.Components.Add(label);
            string bin = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".btgd");
            try
            {
                page.Save(bin, binary: true);
                using (var r = OpenClientReader("BinTGDReader", bin, -1))
                    Assert.Contains(Walk(r), n => n.EndsWith(":Motor on"));
            }
            finally
            {
                File.Delete(bin);
            }
        }
    }
}
