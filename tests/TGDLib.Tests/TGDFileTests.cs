using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using Jalvador.TGDLib;
using Xunit;

namespace TGDLib.Tests
{
    public class TGDFileTests
    {
        [Fact]
        public void TgdSavedAndLoadedKeepsFormStylesComponentsAndBindings()
        {
            var page = new TGDData { Compatibility = TGDData.Compatibility_Panels, BackColor = Color.FromArgb(255, 10, 20, 30) };
            page.Size = new Size(800, 480);
            var style = new TGDData.Style { Name = "Big" };
            style.Setters.Add(new TGDData.Style.PropSetter { Name = "Width", PropertyType = "System.Int32", Value = new SimpleValueHolder(200) });
            page.Styles.Add(style);

            var lamp = new ComponentDescriptor { Name = "Lamp1", ControlType = "Jalvador.HMI.Controls.TVBLabel" };
            var text = new ComponentDescriptor.Property { Name = "Text", PropertyType = "System.String", Value = new SimpleValueHolder("Speed") };
            text.Binding._mcSource = "VR(10)";
            text.Binding._mode = HMIBindingMode.ReadWrite;
            lamp.Properties.Add(text);
            lamp.Properties.Add(new ComponentDescriptor.Property { Name = "Width", PropertyType = "System.Int32", Value = new SimpleValueHolder(120) });
            page.Components.Add(lamp);

            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tgd");
            try
            {
                page.Save(file);
                var loaded = new TGDData();
                loaded.Load(file, null);

                Assert.Equal(new Size(800, 480), loaded.Size);
                Assert.Equal(page.BackColor.ToArgb(), loaded.BackColor.ToArgb());
                Assert.Equal(TGDData.Compatibility_Panels, loaded.Compatibility);
                var loadedStyle = Assert.Single(loaded.Styles);
                Assert.Equal("Big", loadedStyle.Name);
                var setter = Assert.IsType<TGDData.Style.PropSetter>(Assert.Single(loadedStyle.Setters));
                Assert.Equal("200", ((SimpleValueHolder)setter.Value).Value);
                var loadedLamp = Assert.Single(loaded.Components);
                Assert.Equal("Lamp1", loadedLamp.Name);
                var loadedText = loadedLamp.GetProperty("Text");
                Assert.Equal("Speed", ((SimpleValueHolder)loadedText.Value).Value);
                Assert.Equal("VR(10)", loadedText.Binding._mcSource);
                Assert.Equal(HMIBindingMode.ReadWrite, loadedText.Binding._mode);
                Assert.Equal(120, loadedLamp.GetProperty("Width").Value.ConstructValue(null));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TgiSavedAndLoadedKeepsSettingsAndTheClientsOwnElements()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tgi");
            try
            {
                File.WriteAllText(file, "<JalvadorEngineConfig><MCAddress>10.0.0.1</MCAddress><Port>10000</Port></JalvadorEngineConfig>");
                var tgi = new TGI { PreserveUnknownElements = true };
                tgi.LoadFromFile(file);
                Assert.Equal("10.0.0.1", tgi.ServerIP);
                Assert.Equal(TGI.Default.ClientIP, tgi.ClientIP);

                tgi.ServerIP = "127.0.0.1";
                tgi.Locale = "de-DE";
                tgi.KbdLocales = new[] { "en-US", "", "fr-FR" };
                tgi.SaveToFile(file);

                var again = new TGI();
                again.LoadFromFile(file);
                Assert.Equal("127.0.0.1", again.ServerIP);
                Assert.Equal("de-DE", again.Locale);
                Assert.Equal(new[] { "en-US", "fr-FR" }, again.KbdLocales);
                Assert.Contains("<Port>10000</Port>", File.ReadAllText(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void UnrecognizedElementIsWrittenBackWithItsTextCDataAndComments()
        {
            var content = new UnrecognizedContent();
            content.AddElement("size", "<extra a=\"1\">speed<!--note--><![CDATA[x<y]]><sub>2</sub></extra>");
            var text = new StringWriter();
            using (var writer = new TGDXmlWriter(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("page");
                new UnrecognizedContent.Writer(content).WriteElementsAfter(writer, "size");
                writer.WriteEndElement();
            }

            Assert.Equal("<page><extra a=\"1\">speed<!--note--><![CDATA[x<y]]><sub>2</sub></extra></page>", text.ToString());
        }

        [Fact]
        public void StyleSettersWithCommentsLoad()
        {
            var page = new TGDData { Compatibility = TGDData.Compatibility_Panels };
            var style = new TGDData.Style { Name = "Big" };
            style.Setters.Add(new TGDData.Style.PropSetter { Name = "Width", PropertyType = "System.Int32", Value = new SimpleValueHolder(200) });
            style.Setters.Add(new TGDData.Style.VarSetter { Name = "Count", Type = "System.Int32", Value = new SimpleValueHolder(3) });
            page.Styles.Add(style);

            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tgd");
            try
            {
                page.Save(file);
                File.WriteAllText(file, File.ReadAllText(file).Replace("<propsetter>", "<propsetter><!-- wide -->")
                    .Replace("<varsetter>", "<varsetter><!-- counter -->"));
                var loaded = new TGDData();
                loaded.Load(file, null);

                var setters = Assert.Single(loaded.Styles).Setters;
                Assert.Equal("Width", Assert.IsType<TGDData.Style.PropSetter>(setters[0]).Name);
                Assert.Equal("Count", Assert.IsType<TGDData.Style.VarSetter>(setters[1]).Name);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ArrayWithUnequalSidesKeepsEachElementInItsPlace()
        {
            var array = new int[2, 3] { { 1, 2, 3 }, { 4, 5, 6 } };

            var rebuilt = (int[,])TGDValueHolderFactory.Create(array, array.GetType().FullName).ConstructValue(null);

            Assert.Equal(array, rebuilt);
        }
    }
}
