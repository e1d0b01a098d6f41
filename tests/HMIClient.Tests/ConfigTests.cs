using System;
using System.IO;
using System.Xml;
using Jalvador.HMI.Support;
using Jalvador.HMIClient;
using Xunit;

namespace HMIClient.Tests
{
    /// <summary>
    /// The client configuration file (.tgi) as the client and the designer's TGI write it.
    /// </summary>
    public class ConfigTests : IDisposable
    {
        readonly string _file = Path.Combine(Path.GetTempPath(), "cfg" + Guid.NewGuid().ToString("N") + ".tgi");

        public void Dispose()
        {
            if (File.Exists(_file))
                File.Delete(_file);
        }

        [Fact]
        public void SavedConfigurationLoadsBack()
        {
            JalvadorEngineConfig cfg = new JalvadorEngineConfig();
            cfg.ConfigFilename = _file;
            cfg.MCAddress = "127.0.0.1";
            cfg.Port = 10123;
            cfg.KioskMode = true;
            cfg.Timeout = 2500;
            cfg.SaveConfigFile();

            JalvadorEngineConfig loaded = new JalvadorEngineConfig();
            Assert.Equal(JalvadorEngineConfig.TGIStatus.TGI_OK, loaded.Load(_file));
            Assert.Equal("127.0.0.1", loaded.MCAddress);
            Assert.Equal(10123, loaded.Port);
            Assert.True(loaded.KioskMode);
            Assert.Equal(2500UL, loaded.Timeout);
            Assert.NotEqual(0, loaded.ConfigFileCRC);
        }

        [Fact]
        public void DesignerTgiIsRead()
        {
            // the elements the designer's TGI writes
            File.WriteAllText(_file, "<?xml version=\"1.0\"?><JalvadorEngineConfig><MCAddress>10.1.2.3</MCAddress>"
                + "<LocalAddress>10.1.2.4</LocalAddress><Gateway>10.1.2.1</Gateway><Locale>de-DE</Locale>"
                + "<ExtraKbdLocales>fr-FR;en-US</ExtraKbdLocales><Unknown>x</Unknown></JalvadorEngineConfig>");
            JalvadorEngineConfig cfg = new JalvadorEngineConfig();
            Assert.Equal(JalvadorEngineConfig.TGIStatus.TGI_OK, cfg.Load(_file));
            Assert.Equal("10.1.2.3", cfg.MCAddress);
            Assert.Equal("de-DE;fr-FR;en-US", cfg.GetLocaleFilter());
        }

        [Fact]
        public void MissingOrForeignFileIsReported()
        {
            JalvadorEngineConfig cfg = new JalvadorEngineConfig();
            Assert.Equal(JalvadorEngineConfig.TGIStatus.TGI_NOT_FOUND, cfg.Load(_file));
            File.WriteAllText(_file, "<Other/>");
            Assert.Equal(JalvadorEngineConfig.TGIStatus.TGI_UNREADABLE, cfg.Load(_file));
            File.WriteAllText(_file, "<JalvadorEngineConfig><Port>ten</Port></JalvadorEngineConfig>");
            Assert.Equal(JalvadorEngineConfig.TGIStatus.TGI_INVALID, cfg.Load(_file));
        }

        [Fact]
        public void AddressIsReplacedOnlyWhereTheFileHasIt()
        {
            File.WriteAllText(_file, "<JalvadorEngineConfig><MCAddress>10.0.0.1</MCAddress></JalvadorEngineConfig>");
            Assert.True(JalvadorEngineConfig.ReplaceExistingValue(_file, "MCAddress", "10.0.0.2"));
            Assert.False(JalvadorEngineConfig.ReplaceExistingValue(_file, "MCAddress", "10.0.0.2"));
            Assert.False(JalvadorEngineConfig.ReplaceExistingValue(_file, "Port", "1"));
            XmlDocument doc = new XmlDocument();
            doc.Load(_file);
            Assert.Equal("10.0.0.2", doc.DocumentElement["MCAddress"].InnerText);
            Assert.False(JalvadorEngineConfig.ValidateAddress("10.0.0"));
        }

        [Fact]
        public void ManifestPagesAfterAnUnknownElementAreRead()
        {
            // the design's manifest (.tgm): an element the client does not know sits between two
            // page lists
            File.WriteAllText(_file, "<TGM VerMajor=\"1\" VerMinor=\"0\"><Device><Pages><Page File=\"a.tgd\"/></Pages>"
                + "<Extra/><Pages><Page File=\"b.tgd\"/></Pages></Device></TGM>");
            TGM tgm = new TGM();
            Assert.Equal(TGD.ErrorCode.NO_ERROR, tgm.Load(_file));
            Assert.Equal(new[] { "a.tgd", "b.tgd" }, tgm.getPageFilesToLoad().ToArray());
        }
    }
}
