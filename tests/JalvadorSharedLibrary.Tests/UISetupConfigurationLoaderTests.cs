using System;
using System.IO;
using Jalvador.SharedLibrary.UIBuilder.Configuration;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    public class UISetupConfigurationLoaderTests
    {
        [Fact]
        public void ATooNewFirstFileGivesWayToTheClosestVersionNotAboveTheFirmware()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string newer = Path.Combine(dir, "newer.xml");
                string older = Path.Combine(dir, "older.xml");
                File.WriteAllText(newer, "<UISetupConfiguration Version='5.5' />");
                File.WriteAllText(older, "<UISetupConfiguration Version='3' />");

                var configuration = UISetupConfigurationLoader.GetUISetupConfiguration<UISetupConfiguration>(new[] { newer, older }, 5.0, null);

                Assert.Equal(3.0, configuration.Version);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
