using System.Collections.Generic;
using System.Xml;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.Global.Binding;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    public class BindingManagerTests
    {
        [Fact]
        public void LoadingAStoredRangeAnnouncesIt()
        {
            var manager = new BindingManager(BindingType.AnalogInput, null, () => 1000);
            var changed = new List<string>();
            manager.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            var doc = new XmlDocument();
            doc.LoadXml("<Bindings><AnalogInput StartIndex=\"100\" Count=\"50\"/></Bindings>");

            manager.FromXml(doc.DocumentElement);

            Assert.Equal(100, manager.StartIndex);
            Assert.Equal(50, manager.Count);
            Assert.Equal(new[] { "StartIndex", "Count" }, changed);
        }
    }
}
