using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using ICSharpCode.SharpZipLib.Zip;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.HMIComponents;
using Jalvador.PlugIns.HMIDesigner;
using Jalvador.TECP;
using Jalvador.TGDLib;
using MC400SimulatorLib;
using Xunit;

namespace HMIDesigner.MPPlugIn.Tests
{
    /// <summary>
    /// A design as the designer writes it (DesignPackage: the zip with its manifest and the pages
    /// 036 creates through 001's writer), read back as the HMI client (038) and 001 read it, and
    /// sent to the controller stand-in, which names it to the client.
    /// </summary>
    public class DesignPackageTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "hmid-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string design;

        public DesignPackageTests()
        {
            Directory.CreateDirectory(folder);
            design = Path.Combine(folder, "DEMO." + "HMI");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // two pages, the second holding a label bound to VR(10), written as the designer writes a
        // design: pages made by HMIPage.CreateEmptyTGD (PageItem.CreateEmptyContent) and saved by
        // 001, the manifest by DesignPackage.WriteDevice, listed as PageItem.SaveAsXml lists them
        private void WriteTwoPageDesign()
        {
            var device = new HMIDesign { ScreenSize = new Size(800, 480) };
            string work = Path.Combine(folder, "work");
            Directory.CreateDirectory(work);
            var pages = new[] { "MAIN.TGD", "SETUP.TGD" };
            foreach (var page in pages)
                HMIPage.CreateEmptyTGD(Path.Combine(work, page), device, null, DesignPackage.DefaultCompatibility);

            var setup = new TGDData();
            setup.Load(Path.Combine(work, "SETUP.TGD"), null);
            var label = new ComponentDescriptor { Name = "Speed", ControlType = "Jalvador.HMI.Controls.TVBLabel" };
            var text = new ComponentDescriptor.Property { Name = "Text", PropertyType = "System.String", Value = new SimpleValueHolder("0") };
            text.Binding._mcSource = "VR(10)";
            label.Properties.Add(text);
            setup.Components.Add(label);
            setup.Save(Path.Combine(work, "SETUP.TGD"), false, null);

            DesignPackage.Write(design, DesignPackage.DefaultCompatibility,
                w => DesignPackage.WriteDevice(w, device, "MAIN", DesignPackage.DefaultCompatibility,
                    pw =>
                    {
                        foreach (var page in pages)
                        {
                            pw.WriteStartElement(PageItem._keyPage);
                            pw.WriteAttributeString(PageItem._keyFileName, page);
                            pw.WriteEndElement();
                        }
                    },
                    null, null, new string[0]),
                work, pages);
        }

        private static object ClientTgm(string tgmFile)
        {
            Type type = typeof(TECPClient).Assembly.GetType("Jalvador.HMI.Support.TGM", true);
            object tgm = Activator.CreateInstance(type, true);
            object result = type.GetMethod("Load").Invoke(tgm, new object[] { tgmFile });
            Assert.Equal("NO_ERROR", result.ToString());
            return tgm;
        }

        private static T Call<T>(object o, string method)
        {
            return (T)o.GetType().GetMethod(method).Invoke(o, null);
        }

        [Fact]
        public void ATwoPageDesignIsWrittenInTheClientsFormatAndReadBackBy001()
        {
            WriteTwoPageDesign();

            // unpacked as the client unpacks what it takes from the controller
            string client = Path.Combine(folder, "client");
            new FastZip().ExtractZip(design, client, null);
            Assert.True(File.Exists(Path.Combine(client, "DEMO.tgm")));

            object tgm = ClientTgm(Path.Combine(client, "DEMO.tgm"));
            Assert.Equal(new List<string> { "MAIN.TGD", "SETUP.TGD" }, Call<List<string>>(tgm, "getPageFilesToLoad"));
            Assert.Equal("MAIN", Call<string>(tgm, "getStartPage"));
            Assert.Equal((uint)1, (uint)tgm.GetType().GetProperty("MajorVersion").GetValue(tgm));
            Assert.Equal(new List<string> { "MAIN.TGD", "SETUP.TGD" }, DesignPackage.PageFiles(DesignPackage.ReadTgm(design)));

            var main = new TGDData();
            main.Load(Path.Combine(client, "MAIN.TGD"), null);
            Assert.Equal(new Size(800, 480), main.Size);
            Assert.Empty(main.Components);

            var setup = new TGDData();
            setup.Load(Path.Combine(client, "SETUP.TGD"), null);
            Assert.Equal(new Size(800, 480), setup.Size);
            var label = Assert.Single(setup.Components);
            Assert.Equal("Speed", label.Name);
            Assert.Equal("VR(10)", label.GetProperty("Text").Binding._mcSource);
        }

        sealed class Errors : ITECPErrorCallback
        {
            public void ErrorOccurred(TECPErrorCode z_Code, string z_ErrorStr) { }
            public void ExceptionOccurred(TECPErrorCode z_Code, Exception e) { }
        }

        sealed class NoProgress : ITECPFileTransCallback
        {
            public void OnBlockTransfer(string z_Filename, int z_Number, int z_FileSize, int z_BlockSize) { }
        }

        [Fact]
        public void ADesignSentToTheControllerIsNamedThereForTheClient()
        {
            WriteTwoPageDesign();

            using (var controller = new SimulatedController(IPAddress.Loopback, 0) { HmiPort = 0 })
            {
                controller.Start();

                // sent as the designer's item goes (029's ProjectItemEntry): the file, its name,
                // the type its descriptor registers, the storage
                var port = new CommunicationsPort();
                try
                {
                    var context = new TimeoutCommunicationsContext(5000);
                    Assert.True(port.CreateTCP("127.0.0.1", (short)controller.CommandPort, 0, 0, 2000, false, context), context.Error.ErrorString);
                    Assert.True(port.Open(CommunicationsCapability_t.mpe, context), context.Error.ErrorString);
                    var entry = new ProgramProtocol.ProgramEntry(design, "DEMO", ProgramType_t.PART_HMI_PACKAGE, ProgramStorage_t.MIN_PROGRAM_STORAGE);
                    context = new TimeoutCommunicationsContext(5000);
                    Assert.True(port.ProgramFromPcToController(new[] { entry }, PROJECT_ENCRYPTION.KeyType_t.NoKey, null, true,
                        ProgramProtocol.ProgramTransferType_t.fast, context), context.Error.ErrorString);
                }
                finally
                {
                    port.Close(CommunicationsCapability_t.all);
                }

                // the client connects to the HMI port, is told the design's name and takes it
                var client = new TECPClient(new Errors(), "127.0.0.1", "127.0.0.1", controller.HmiPort, 8);
                string hmiName, error;
                int hmiSize, poll;
                Assert.Equal(TECPErrorCode.NO_ERROR, client.Connect(TECPClient.SyncMode.SYNC_TIMEOUT, 3000, out hmiName, out hmiSize, out poll, 0, out error));
                try
                {
                    Assert.Equal("DEMO", hmiName);
                    Assert.Equal((int)new FileInfo(design).Length, hmiSize);

                    string taken = Path.Combine(folder, "taken.zip");
                    int crc = 0;
                    bool got;
                    Assert.Equal(TECPErrorCode.NO_ERROR, client.FileGet(false, ref crc, "RAM:" + hmiName, taken, out got, new NoProgress(),
                        TECPClient.SyncMode.SYNC_TIMEOUT, 5000, out error));
                    Assert.True(got, error);
                    Assert.Equal(File.ReadAllBytes(design), File.ReadAllBytes(taken));
                }
                finally
                {
                    client.ShutDown();
                    client.Disconnect();
                }
            }
        }
    }
}
