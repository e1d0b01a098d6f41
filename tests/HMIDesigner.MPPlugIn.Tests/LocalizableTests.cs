using System.Linq;
using System.Reflection;
using Jalvador.PlugIns.HMIDesigner.Properties;
using Xunit;

namespace HMIDesigner.MPPlugIn.Tests
{
    public class LocalizableTests
    {
        // the commands, menus and messages take their texts from here (a RoutedUICommand refuses a
        // null text): every name the designer reads has one, but for the feature lists of client
        // versions ("Uniplay_1.24.4.584"), which are not known and list nothing
        [Fact]
        public void EveryNameHasAText()
        {
            var missing = typeof(Localizable).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string) && !p.Name.StartsWith("Uniplay_") && string.IsNullOrEmpty((string)p.GetValue(null)))
                .Select(p => p.Name).ToList();
            Assert.Empty(missing);
            Assert.Equal("Invalid design file x", string.Format(Localizable.ErrInvalidDesignFile_0_, "x"));
        }
    }
}
