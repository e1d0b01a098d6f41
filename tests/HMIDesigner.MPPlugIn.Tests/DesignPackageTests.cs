using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using Jalvador.HMIComponents;
using Jalvador.PlugIns.HMIDesigner;
using Jalvador.TECP;
using Jalvador.TGDLib;
using Xunit;

namespace HMIDesigner.MPPlugIn.Tests
{
    /// <summary>
    /// A design's file as DesignItem writes it (DesignPackage.Write with WriteDevice: the zip with its
    /// manifest, its pages and the component defaults of the design's private TGT, made from the
    /// client library that ships beside 001) and reads it back (ReadTgm, ReadComponents), and as the
    /// HMI client (038) reads it.
    /// </summary>
    public class DesignPackageTests : IDisposable
    {
        private const string ButtonType = "Jalvador.HMI.Controls.TVBButton";

        private readonly string folder = Path.Combine(Path.GetTempPath(), "hmid-tests-" + Guid.NewGuid().ToString("N"));

        public DesignPackageTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // the design's pages, each listed in the manifest as PageItem.SaveAsXml lists it
        private static readonly string[] Pages = { "MAIN.TGD" };

        private static void WritePages(IXmlWriter w)
        {
            foreach (var page in Pages)
            {
                w.WriteStartElement(PageItem._keyPage);
                w.WriteAttributeString(PageItem._keyFileName, page);
                w.WriteEndElement();
            }
        }

        // a design file written as DesignItem.WritePackage writes it: its pages from the working
        // folder, the manifest's Device with the private TGT
        private string WriteDesign(string name, PrivateTGT tgt)
        {
            var device = new HMIDesign { ScreenSize = new Size(800, 480) };
            string work = Path.Combine(folder, "work");
            Directory.CreateDirectory(work);
            foreach (var page in Pages)
                HMIPage.CreateEmptyTGD(Path.Combine(work, page), device, null, DesignPackage.DefaultCompatibility);
            string design = Path.Combine(folder, name + ".HMI");
            DesignPackage.Write(design, DesignPackage.DefaultCompatibility,
                w => DesignPackage.WriteDevice(w, device, "MAIN", DesignPackage.DefaultCompatibility, WritePages, null, tgt, new string[0]),
                work, Pages);
            return design;
        }

        // the design's component library: the client's components (the page and the unknown
        // control) and a button whose text the design gave a default
        private static PrivateTGT DesignComponents()
        {
            var tgt = new PrivateTGT(DesignPackage.DefaultCompatibility);
            var button = tgt.AddComponent(ButtonType);
            button.GetProperty("Text").DefaultValue = new SimpleValueHolder("START", typeof(string).FullName);
            return tgt;
        }

        private static Dictionary<string, string> Defaults(PrivateTGT tgt)
        {
            return tgt.Components.SelectMany(c => c.Properties.Where(p => p.DefaultValue != null)
                    .Select(p => new KeyValuePair<string, string>(c.TypeName + "." + p.Name, ((SimpleValueHolder)p.DefaultValue).Value)))
                .ToDictionary(kv => kv.Key, kv => kv.Value);
        }

        private static PrivateTGT ReadBack(string design)
        {
            var device = DesignPackage.ReadTgm(design).DocumentElement[DesignPackage.KeyDevice];
            var tgt = new PrivateTGT(DesignPackage.DefaultCompatibility);
            DesignPackage.ReadComponents(device, tgt);
            return tgt;
        }

        [Fact]
        public void TheClientReadsTheDesignsPagesAndComponentDefaults()
        {
            string design = WriteDesign("DEMO", DesignComponents());

            // unpacked as the client unpacks what it takes from the controller
            string client = Path.Combine(folder, "client");
            new FastZip().ExtractZip(design, client, null);
            Type type = typeof(TECPClient).Assembly.GetType("Jalvador.HMI.Support.TGM", true);
            object tgm = Activator.CreateInstance(type, true);
            Assert.Equal("NO_ERROR", type.GetMethod("Load").Invoke(tgm, new object[] { Path.Combine(client, "DEMO.tgm") }).ToString());

            Assert.Equal(Pages.ToList(), (List<string>)type.GetMethod("getPageFilesToLoad").Invoke(tgm, null));
            Assert.Equal("MAIN", (string)type.GetMethod("getStartPage").Invoke(tgm, null));
            var setters = (IDictionary)type.GetProperty("DefaultPropertySetters").GetValue(tgm);
            Type button = typeof(TECPClient).Assembly.GetType(ButtonType, true);
            var buttonSetters = ((IEnumerable)setters[button]).Cast<object>().ToList();
            var setter = Assert.Single(buttonSetters);
            Assert.Equal("START", setter.GetType().GetField("Value").GetValue(setter));

            var page = new TGDData();
            page.Load(Path.Combine(client, "MAIN.TGD"), null);
            Assert.Equal(new Size(800, 480), page.Size);
        }

        [Fact]
        public void ADesignReadBackAndWrittenAgainKeepsItsComponents()
        {
            var tgt = DesignComponents();
            string first = WriteDesign("FIRST", tgt);

            var reopened = ReadBack(first);
            Assert.Equal(tgt.Components.Select(c => c.TypeName), reopened.Components.Select(c => c.TypeName));
            Assert.Equal(Defaults(tgt), Defaults(reopened));

            string second = WriteDesign("SECOND", reopened);
            var again = ReadBack(second);
            Assert.Equal(tgt.Components.Select(c => c.TypeName), again.Components.Select(c => c.TypeName));
            Assert.Equal(new Dictionary<string, string> { { ButtonType + ".Text", "START" } }, Defaults(again));
        }
    }
}
