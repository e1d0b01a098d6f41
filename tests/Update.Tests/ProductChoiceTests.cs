using System;
using System.IO;
using UpdaterApp;
using Xunit;

namespace Update.Tests
{
    public class ProductChoiceTests
    {
        [Fact]
        public void SelectorOffersTheKnownProductOnlyWhenOneIsGiven()
        {
            using (var known = new ProductSelector(Device.Product_Pendant))
            using (var unknown = new ProductSelector(String.Empty))
            {
                Assert.Equal(Device.Product_Pendant, known.Selected);
                Assert.Null(unknown.Selected);
            }
        }

        [Fact]
        public void ProductIdFileKeepsTheChoiceAndMapsOldNames()
        {
            string file = Path.GetTempFileName();
            try
            {
                Assert.True(Device.WriteIDFile(file, Device.Product_Pendant));
                Assert.True(Device.ReadIDFile(file));
                Assert.Equal(Device.Product_Pendant, Device.ProductID);

                // a file of an older updater names only the product, e.g. "Uniplay10"
                File.WriteAllText(file, "<UniplayProductData><product>Uniplay10</product></UniplayProductData>");
                Assert.True(Device.ReadIDFile(file));
                Assert.Equal(Device.Product_Uniplay, Device.ProductID);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
