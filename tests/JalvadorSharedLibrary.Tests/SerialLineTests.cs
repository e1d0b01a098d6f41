using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Jalvador.SharedLibrary.XSD;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    /// <summary>
    /// The serial line type as the controller data files write it: each RS-485 wiring by its own
    /// schema value, on the member that the controller's port mode number casts to.
    /// </summary>
    public class SerialLineTests
    {
        [Fact]
        public void EachRS485WiringIsWrittenAsItsOwnSchemaValue()
        {
            var serializer = new XmlSerializer(typeof(serialParameters_t));
            string Write(serialLine_t line)
            {
                var text = new StringWriter();
                serializer.Serialize(text, new serialParameters_t { LineType = line, LineTypeSpecified = true });
                return XElement.Parse(text.ToString()).Elements().Single(e => e.Name.LocalName == "LineType").Value;
            }

            Assert.Equal("RS-485, 2 wire", Write(serialLine_t.serialLine2WireRS485));
            Assert.Equal("RS-485, 4 wire", Write(serialLine_t.serialLine4WireRS485));
        }
    }
}
