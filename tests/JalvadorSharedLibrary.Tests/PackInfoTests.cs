using System;
using System.IO;
using Jalvador.SharedLibrary.Pack;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    public class PackInfoTests
    {
        [Fact]
        public void APackMarkerMatchesItsPackUntilThePackChanges()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string pack = Path.Combine(dir, "Content.zip");
                string marker = Path.Combine(dir, "Content.unpack");
                File.WriteAllText(pack, "first pack");

                SimplePackInfo.CreateFor(pack).Write(marker);
                SimplePackInfo read = SimplePackInfo.Load(marker);

                Assert.Equal(pack, read.File);
                Assert.Equal(10, read.FileSize);
                Assert.True(SimplePackInfo.CreateFor(pack).Match(read));

                File.WriteAllText(pack, "a longer second pack");
                Assert.False(SimplePackInfo.CreateFor(pack).Match(read));
                // no marker yet: nothing matches it, so the pack is unpacked
                Assert.False(SimplePackInfo.CreateFor(pack).Match(SimplePackInfo.Load(Path.Combine(dir, "none.unpack"))));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
