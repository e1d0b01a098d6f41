using System.IO;
using System.Xml;
using Jalvador.HMI.Controls;
using Xunit;

namespace HMIClient.Tests
{
    /// <summary>
    /// Keypad layouts (LayoutDef) written back to XML.
    /// </summary>
    public class LayoutTests
    {
        [Fact]
        public void MarginWithTwoValuesIsSaved()
        {
            var layout = new LayoutDef("Numeric", new LayoutDef.Row[0], new[] { 2, 4, 2, 4 }, 0, 0, null, null);
            var text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text))
            {
                layout.SaveToXml(writer);
            }
            Assert.Contains("margin=\"2,4\"", text.ToString());
        }
    }
}
