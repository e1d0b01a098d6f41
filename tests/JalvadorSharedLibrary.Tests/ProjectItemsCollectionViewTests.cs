using System.Collections.ObjectModel;
using System.ComponentModel;
using Jalvador.SharedLibrary;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    /// <summary>
    /// The sorted root view over a project's items and groups.
    /// </summary>
    public class ProjectItemsCollectionViewTests
    {
        private class Entry : IGroupableItem
        {
            public string Id { get; set; }
            public IItemGroup Group { get; set; }
            public string DisplayName => Id;
            public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
        }

        [Fact]
        public void ADisposedViewNoLongerFollowsItsSource()
        {
            var items = new ObservableCollection<IGroupableItem>();
            var view = new ProjectItemsCollectionView(items, null);

            view.Dispose();
            items.Add(new Entry { Id = "a" });

            Assert.Empty(view);
        }
    }
}
