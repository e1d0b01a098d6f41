using System;
using System.IO;
using Jalvador.PlugIns.HMIDesigner;
using Xunit;

namespace HMIDesigner.MPPlugIn.Tests
{
    public class UniplayVersionFileTests
    {
        // the device's Uniplay.dat, as the device setup window reads it after fetching it: packed
        // Major << 16 | Minor values for the Windows version and the canvas (width high, height low)
        [Fact]
        public void DeviceFileIsRead()
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file,
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
                    "<UniplayVersionData>\n" +
                    "  <platform>2</platform>\n" +
                    "  <windows_version>" + ((6 << 16) | 1) + "</windows_version>\n" +
                    "  <canvas_size>" + ((800 << 16) | 600) + "</canvas_size>\n" +
                    "  <qt_version>5.12.3</qt_version>\n" +
                    "  <executable_version>2.3.0.14</executable_version>\n" +
                    "  <tecp_version>1.4</tecp_version>\n" +
                    "  <device_type>HMI-7</device_type>\n" +
                    "  <id>0042</id>\n" +
                    "</UniplayVersionData>\n");

                var info = new UniplayVersionFile();
                info.LoadFromFile(file);

                Assert.Equal(2, info.Platform);
                Assert.Equal("6.1", info.WindowsVersion);
                Assert.Equal(800, info.CanvasSize.Width);
                Assert.Equal(600, info.CanvasSize.Height);
                Assert.Equal(new Version(5, 12, 3), info.QtVersion);
                Assert.Equal(new Version(2, 3, 0, 14), info.ClientVersion);
                Assert.Equal("1.4", info.TECPVersion);
                Assert.Equal("HMI-7", info.DevType);
                Assert.Equal("0042", info.ID);
            }
            finally
            {
                File.Delete(file);
            }
        }

        // a file saved by SaveToFile reads back with the same canvas (not turned 90 degrees) and
        // Windows version (not a "Major.Minor" text that the reader cannot parse)
        [Fact]
        public void SavedFileReadsBackTheSame()
        {
            string device = Path.GetTempFileName();
            string saved = Path.GetTempFileName();
            try
            {
                File.WriteAllText(device,
                    "<UniplayVersionData><platform>1</platform><windows_version>" + ((10 << 16) | 0) +
                    "</windows_version><canvas_size>" + ((1024 << 16) | 768) + "</canvas_size>" +
                    "<executable_version>1.5.2.0</executable_version></UniplayVersionData>");
                var info = new UniplayVersionFile();
                info.LoadFromFile(device);
                info.SaveToFile(saved);

                var again = new UniplayVersionFile();
                again.LoadFromFile(saved);

                Assert.Equal("10.0", again.WindowsVersion);
                Assert.Equal(1024, again.CanvasSize.Width);
                Assert.Equal(768, again.CanvasSize.Height);
                Assert.Equal(new Version(1, 5, 2, 0), again.ClientVersion);
            }
            finally
            {
                File.Delete(device);
                File.Delete(saved);
            }
        }
    }
}
