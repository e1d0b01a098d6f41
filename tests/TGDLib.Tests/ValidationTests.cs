using System.Linq;
using Jalvador.TGDLib;
using Xunit;

namespace TGDLib.Tests
{
    public class ValidationTests
    {
        private static ComponentDescriptor Box(string name, int width, int height)
        {
            var box = new ComponentDescriptor { Name = name, ControlType = "Jalvador.HMI.Controls.TVBPanel" };
            box.Properties.Add(new ComponentDescriptor.Property { Name = "Width", PropertyType = "System.Int32", Value = new SimpleValueHolder(width) });
            box.Properties.Add(new ComponentDescriptor.Property { Name = "Height", PropertyType = "System.Int32", Value = new SimpleValueHolder(height) });
            return box;
        }

        [Fact]
        public void ValidatorReportsAComponentOfZeroSize()
        {
            var page = new TGDData();
            var flat = Box("Flat", 100, 0);
            var good = Box("Good", 100, 20);
            page.Components.Add(flat);
            page.Components.Add(good);

            bool valid = page.ValidateAgainst(null, page.Name);

            Assert.False(valid);
            Assert.True(good.IsValid);
            Assert.Equal(new[] { "Component Flat has zero size" }, page.ValidationErrors().ToArray());
        }
    }
}
