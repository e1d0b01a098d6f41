using System;
using System.IO;
using System.Text;
using System.Xml;
using UpdaterApp;
using Xunit;

namespace Update.Tests
{
    public class TGIPatcherTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "tgipatch-" + Guid.NewGuid().ToString("N"));

        public TGIPatcherTests()
        {
            Directory.CreateDirectory(_dir);
            File.WriteAllText(Path.Combine(_dir, "JalvadorConfig.tgi"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><JalvadorEngineConfig><MCAddress>127.0.0.1</MCAddress><Port>10000</Port></JalvadorEngineConfig>");
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        XmlElement Config()
        {
            var doc = new XmlDocument();
            doc.Load(Path.Combine(_dir, "JalvadorConfig.tgi"));
            return doc.DocumentElement;
        }

        [Fact]
        public void PatchReplacesAndAddsSettingsAndKeepsTheOthers()
        {
            var patch = Encoding.UTF8.GetBytes("<JalvadorEngineConfig><Port>10001</Port><Locale>de-DE</Locale></JalvadorEngineConfig>");

            TGIPatcher.PatchFile(_dir, patch);

            var root = Config();
            Assert.Equal("127.0.0.1", root["MCAddress"].InnerText);
            Assert.Single(root.GetElementsByTagName("Port"));
            Assert.Equal("10001", root["Port"].InnerText);
            Assert.Equal("de-DE", root["Locale"].InnerText);
        }

        [Fact]
        public void TheBuildsEmptyPatchLeavesTheFileAlone()
        {
            var before = File.ReadAllBytes(Path.Combine(_dir, "JalvadorConfig.tgi"));

            TGIPatcher.PatchFile(_dir);

            Assert.Equal(before, File.ReadAllBytes(Path.Combine(_dir, "JalvadorConfig.tgi")));
        }
    }
}
