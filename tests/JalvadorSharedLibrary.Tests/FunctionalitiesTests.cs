using System.Linq;
using System.Xml.Linq;
using Jalvador.SharedLibrary.Functionalities;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    public class FunctionalitiesTests
    {
        [Fact]
        public void AProfileOfKnownFunctionalitiesIsSavedAndLoadedBack()
        {
            var profile = new FunctionalitiesConfigurationProfile { Name = "Operator" };
            profile.Functionalities.Add(new FunctionalityConfiguration
            {
                Key = GlobalKnownFunctionalities.ManagePackages, Name = "Packages", Description = "Manage packages", Enable = true,
                Configuration = new XElement("Configuration", new XAttribute("Mode", "ReadOnly"))
            });
            profile.Functionalities.Add(new FunctionalityConfiguration { Key = GlobalKnownFunctionalities.ResetMC, Name = "Reset", Description = "" });

            XElement xml = profile.ToXml("Profile");
            var read = new FunctionalitiesConfigurationProfile();
            read.FromXml(xml);

            Assert.Equal("Operator", read.Name);
            var items = read.Functionalities.ToList();
            Assert.Equal(new[] { "MP.ManagePackages", "Controller.ResetMC" }, items.Select(f => f.Key));
            Assert.Equal(new[] { true, false }, items.Select(f => f.Enable));
            Assert.Equal("ReadOnly", (string)items[0].Configuration.Attribute("Mode"));
            Assert.Equal("Packages", items[0].Name);

            // settings only: keys, switches and configuration, no names
            var settings = profile.ToXml("Profile", true);
            Assert.DoesNotContain(settings.Descendants(), e => e.Attribute("Description") != null);
        }

        [Fact]
        public void AnUnnamedProfileIsSavedWithoutAName()
        {
            var profile = new FunctionalitiesConfigurationProfile();

            XElement xml = profile.ToXml("Profile");
            var read = new FunctionalitiesConfigurationProfile();
            read.FromXml(xml);

            Assert.Null(xml.Attribute("Name"));
            Assert.Equal(string.Empty, read.Name);
        }

        [Fact]
        public void ASettingMadeFromKeyAndDefaultIsSavedInFull()
        {
            var setting = new FunctionalitySettingItem("QuickFind", true);

            XElement xml = setting.ToXml("Setting");

            Assert.Equal("QuickFind", (string)xml.Attribute("Key"));
            Assert.Equal(string.Empty, (string)xml.Attribute("Name"));
        }
    }
}
