using System.Linq;
using Jalvador.PlugIns.OscilloscopeTool;
using Xunit;

namespace OscilloscopeTool.MPPlugIn.Tests
{
    /// <summary>
    /// The recent parameter names that the scope's parameter list remembers on its root
    /// (ParamsInfos.AddToRecent, called as a trace's parameter is chosen).
    /// </summary>
    public class ParamsInfosTests
    {
        [Fact]
        public void TheLeastRecentlyUsedNameIsTheOneDropped()
        {
            var root = new ParamsInfos.TreeParamItem(null) { MaxRecent = 3 };
            foreach (var name in new[] { "A", "B", "C", "A", "B", "D" })
                root.AddToRecent(name, 0);

            Assert.Equal(new[] { "A", "B", "D" }, root.Children.Select(c => c.Name));
        }
    }
}
