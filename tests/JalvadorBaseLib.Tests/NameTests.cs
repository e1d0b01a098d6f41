using System.Collections.Generic;
using Jalvador.BaseLib;
using Xunit;

namespace JalvadorBaseLib.Tests
{
    public class NameTests
    {
        [Fact]
        public void UniqueNamesTakeANumberAboveTheHighestSuffix()
        {
            var names = new List<string>();
            Assert.Equal("Box", names.AddAndMakeUniqueName("Box", "."));
            Assert.Equal("Box.1", names.AddAndMakeUniqueName("Box", "."));
            names.Add("Box.4");
            names.Add("Boxer.9");
            Assert.Equal("Box.5", names.AddAndMakeUniqueName("Box", "."));
            Assert.Equal("NONAME", names.AddAndMakeUniqueName(null, "."));
        }

        [Fact]
        public void NextNameIncrementsTheTrailingNumber()
        {
            Assert.Equal("Item10", "Item9".GetNextName());
            Assert.Equal("Buffer1", "Buffer".GetNextName());
            Assert.Equal("43", "42".GetNextName());
            Assert.Equal("1", "".GetNextName());
        }
    }
}
