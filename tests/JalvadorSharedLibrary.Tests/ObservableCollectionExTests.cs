using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Jalvador.SharedLibrary;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    public class ObservableCollectionExTests
    {
        [Fact]
        public void AddRangeAnnouncesTheWholeRangeOnceWithTheItemsAlreadyIn()
        {
            var col = new ObservableCollectionEx<string> { "a" };
            var changing = new List<string>();
            int changed = 0;
            col.CollectionChanging += (s, e) =>
                changing.Add($"{e.Action} {e.StartIndex} {e.Count} {string.Join(",", col.Skip(e.StartIndex).Take(e.Count))}");
            col.CollectionChanged += (s, e) => changed++;

            col.AddRange(new[] { "b", "c" });

            Assert.Equal(new[] { "Add 1 2 b,c" }, changing);
            Assert.Equal(1, changed);
            Assert.Equal(new[] { "a", "b", "c" }, col);
        }

        [Fact]
        public void RemovingAndClearingAnnounceTheItemsWhileTheyAreStillIn()
        {
            var col = new ObservableCollectionEx<string> { "a", "b", "c" };
            var changing = new List<string>();
            col.CollectionChanging += (s, e) =>
                changing.Add($"{e.Action} {string.Join(",", col.Skip(e.StartIndex).Take(e.Count))}");

            col.RemoveAt(1);
            col[0] = "x";
            col.Clear();

            Assert.Equal(new[] { "Remove b", "Remove a", "Add x", "Remove x,c" }, changing);
            Assert.Empty(col);
        }

        [Fact]
        public void AddingNothingRaisesNothing()
        {
            var col = new ObservableCollectionEx<int>();
            bool raised = false;
            col.CollectionChanging += (s, e) => raised = true;
            col.CollectionChanged += (s, e) => raised = true;

            col.AddRange(Enumerable.Empty<int>());

            Assert.False(raised);
        }
    }
}
