using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Jalvador.PlugIns.IEC61131_3.Models;
using Xunit;

namespace IECProjectProvider.MPPlugIn.Tests
{
    public class ExternalReferenceListTests
    {
        // the task's list of library objects it uses is written and read as ContainerTask does
        // (SetExternalReferences / GetExternalReferences): <extobj><lib path=".."><obj name=".."/></lib></extobj>
        [Fact]
        public void ListIsWrittenAsExtobjXmlAndReadBack()
        {
            var list = new ExternalReferenceList
            {
                Libraries = new[]
                {
                    new ExternalLibraryReference
                    {
                        Path = @"C:\Libs\Motion.lib",
                        Objects = new[] { new ExternalObjectReference { Name = "MC_MoveAbs" }, new ExternalObjectReference { Name = "MC_Stop" } }
                    }
                }
            };

            XDocument doc = new XDocument();
            using (XmlWriter xmlWriter = doc.CreateWriter())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ExternalReferenceList));
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", "");
                serializer.Serialize(xmlWriter, list, ns);
            }
            string s = doc.ToString();

            XElement lib = XElement.Parse(s).Element("lib");
            Assert.Equal("extobj", XElement.Parse(s).Name.LocalName);
            Assert.Equal(@"C:\Libs\Motion.lib", (string)lib.Attribute("path"));
            Assert.Equal(2, System.Linq.Enumerable.Count(lib.Elements("obj")));

            var read = (ExternalReferenceList)new XmlSerializer(typeof(ExternalReferenceList)).Deserialize(XmlReader.Create(new StringReader(s)));
            Assert.Equal("MC_Stop", read.Libraries[0].Objects[1].Name);
            // references sort by name; a null reference sorts last
            Assert.True(read.Libraries[0].Objects[0].CompareTo(read.Libraries[0].Objects[1]) < 0);
            Assert.Equal(-1, read.Libraries[0].Objects[0].CompareTo(null));
        }
    }
}
