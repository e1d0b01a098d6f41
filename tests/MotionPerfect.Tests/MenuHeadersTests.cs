using System.IO;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using Xunit;

namespace MotionPerfect.Tests
{
    public class MenuHeadersTests
    {
        [Fact]
        public void EveryHeaderOfTheMainWindowsMenusHasText()
        {
            // the headers MainWindow.xaml takes from the string table ({x:Static loc:StringTable.Name})
            string xaml = File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(MenuHeadersTests).Assembly.Location), "MainWindow.xaml"));
            var names = Regex.Matches(xaml, @"Header=""\{x:Static loc:StringTable\.(\w+)\}""").Cast<Match>().Select(m => m.Groups[1].Value).Distinct().ToList();

            // the strings StringTable's ResourceManager reads (Mono cannot read the assembly's WPF attributes that the
            // ResourceManager asks for, so the test reads the same embedded table itself)
            using (var strings = new ResourceSet(typeof(Jalvador.MotionPerfect.Connection).Assembly.GetManifestResourceStream("Jalvador.MotionPerfect.LocalResources.StringTable.resources")))
            {
                Assert.Contains("mhOptions___", names);
                Assert.Empty(names.Where(n => string.IsNullOrWhiteSpace(strings.GetString(n))));
                Assert.Equal("Options...", strings.GetString("mhOptions___"));
                Assert.Equal("Connect In Direct Mode", strings.GetString("mh_ConnectInDirectMode"));
            }
        }
    }
}
