using System.Collections.Generic;
using System.Linq;
using Jalvador.BaseLib;
using Xunit;

namespace JalvadorBaseLib.Tests
{
    public class CollectionsTests
    {
        [Fact]
        public void GroupListShowsGroupsAsOneFlatList()
        {
            var list = new GroupList<string>();
            var header = new List<string> { "Axis 0" };
            var values = new List<string> { "SPEED", "ACCEL", "DECEL" };
            int resets = 0;
            list.CollectionChanged += (s, e) => resets++;

            list.AddGroup(header);
            list.InsertGroup(list.IndexOfGroup(header) + 1, values);
            Assert.Equal(4, list.Count);
            Assert.Equal("ACCEL", list[2]);
            Assert.Equal(3, list.IndexOf("DECEL"));
            Assert.Equal(new[] { "Axis 0", "SPEED", "ACCEL", "DECEL" }, Flat(list));

            Assert.True(list.RemoveGroup(values));
            Assert.False(list.RemoveGroup(values));
            Assert.Equal(new[] { "Axis 0" }, Flat(list));
            Assert.Equal(3, resets);
        }

        private static string[] Flat(GroupList<string> list)
        {
            var items = new List<string>();
            foreach (var item in list)
                items.Add(item);
            return items.ToArray();
        }

        [Fact]
        public void GroupListIsFreedWhenAGroupIsAddedDuringEnumeration()
        {
            var list = new GroupList<string>();
            list.AddGroup(new List<string> { "Axis 0" });
            list.AddGroup(new List<string> { "SPEED" });

            using (var items = list.GetEnumerator())
            {
                Assert.True(items.MoveNext());
                list.AddGroup(new List<string> { "Axis 1" });
                Assert.Throws<System.InvalidOperationException>(() => items.MoveNext());
            }
            Assert.True(System.Threading.Tasks.Task.Run(() => list.IndexOfGroup(null)).Wait(5000));
        }

        [Fact]
        public void CircularBufferKeepsTheNewestItemsOldestFirst()
        {
            var history = new CircularBuffer<double>(3);
            foreach (var v in new double[] { 1, 2, 3, 4, 5 })
                history.Put(v);

            var window = new double[3];
            Assert.Equal(3, history.Peek(window, window.Length));
            Assert.Equal(new double[] { 3, 4, 5 }, window);

            Assert.True(history.Get(out double oldest));
            Assert.Equal(3, oldest);
            Assert.Equal(2, history.Peek(window, window.Length));
            history.Clear();
            Assert.False(history.Get(out _));
        }

        [Fact]
        public void BinarySearchFindsEntryBySortedKey()
        {
            IReadOnlyList<int> addresses = new[] { 0x1600, 0x1601, 0x1A00, 0x6040, 0x6041 };
            Assert.True(BinarySearch<int>.Find(addresses, e => 0x6040.CompareTo(e), out int index));
            Assert.Equal(3, index);
            Assert.True(BinarySearch<int>.Find(addresses, e => 0x1600.CompareTo(e), out index));
            Assert.Equal(0, index);
            Assert.False(BinarySearch<int>.Find(addresses, e => 0x1A01.CompareTo(e), out index));
            Assert.False(BinarySearch<int>.Find(new int[0], e => 0, out index));
        }
    }
}
