using System;
using System.IO;
using System.Linq;
using Jalvador.TGDLib;
using Xunit;

namespace TGDLib.Tests
{
    /// <summary>A control type as a component library describes it.</summary>
    public class Gauge
    {
        public int Level { get; set; }
        public string Caption { get; set; }
        public event EventHandler Overflow;
    }

    public class TGTTests
    {
        [Fact]
        public void TgtSavedLoadedAndFoundByTheRepository()
        {
            var tgt = new TGT();
            var gauge = new Component(tgt, typeof(Gauge), null) { IsUsed = true };
            gauge.Properties.First(p => p.Name == "Level").IsUsed = true;
            tgt.Components.Add(gauge);

            string folder = Path.Combine(Path.GetDirectoryName(typeof(TGTRepository).Assembly.Location), "TGT");
            Directory.CreateDirectory(folder);
            // The repository lists "Uniplay-*." + tgtFileExtension; names are case-sensitive here.
            string older = Path.Combine(folder, "Uniplay-2.0.0.0." + TGTRepository.tgtFileExtension);
            string newer = Path.Combine(folder, "Uniplay-2.5.0.0." + TGTRepository.tgtFileExtension);
            try
            {
                new TGT().Save(older);
                tgt.Save(newer);

                Version selected;
                TGT found = TGTRepository.GetItem(new Version(2, 1, 0, 0), out selected);

                Assert.Equal(new Version(2, 5, 0, 0), selected);
                Component c = found.FindComponent(typeof(Gauge).FullName);
                Assert.NotNull(c);
                Assert.Equal("System.Int32", c.GetProperty("Level").TypeName);
                Assert.Null(c.GetProperty("Caption", true));
            }
            finally
            {
                File.Delete(older);
                File.Delete(newer);
            }
        }

        [Fact]
        public void RemovedLocalFunctionIsNoLongerLookedUp()
        {
            var tgt = new TGT();
            var speed = new LocalFunction { BasicCode = "FUNCTION Speed(axis AS Integer) AS Double" };
            tgt.LocalFunctions.Add(speed);
            tgt.LocalFunctions.Add(new LocalFunction { BasicCode = "FUNCTION Home()" });
            Assert.Same(speed, tgt.LocalFunctionsDictionary["speed"]);

            tgt.LocalFunctions.Remove(speed);
            Assert.Equal(new[] { "home" }, tgt.LocalFunctionsDictionary.Keys);
        }
    }
}
