using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Jalvador.SharedLibrary;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    public class PropertyRepositoryTests
    {
        [Fact]
        public void ToXmlWritesWhileAnotherThreadSetsAndResetsProperties()
        {
            var repository = new PropertyRepository();
            for (int i = 0; i < 50; i++)
                repository.SetProperty("Item" + i, "Width", "10");
            bool stop = false;
            var writer = new Thread(() =>
            {
                for (int n = 0; !Volatile.Read(ref stop); n++)
                {
                    repository.SetProperty("Moving", "Width", n.ToString());
                    repository.ResetProperty("Moving", "Width");
                }
            });
            writer.Start();
            try
            {
                for (int n = 0; n < 2000; n++)
                {
                    var xeParent = new XElement("Controller");
                    Assert.True(repository.ToXml(xeParent));
                    Assert.True(xeParent.Element("PropertyRepository").Elements("Item").Count() >= 50);
                }
            }
            finally
            {
                Volatile.Write(ref stop, true);
                writer.Join();
            }
        }
    }
}
