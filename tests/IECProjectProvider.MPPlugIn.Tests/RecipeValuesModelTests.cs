using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.ViewModels;
using Xunit;

namespace IECProjectProvider.MPPlugIn.Tests
{
    /// <summary>
    /// The recipe grid reads a row's values through RecipeValuesModel and listens to its changes.
    /// </summary>
    public class RecipeValuesModelTests
    {
        // A value typed into the blank cell past the row's end is kept when its column is added;
        // adding and deleting a column each tell the listening grid to read the row again
        [Fact]
        public void AddingAndDeletingAValueTellsTheGrid()
        {
            var values = new ObservableCollection<RecipeValue> { new RecipeValue("1") };
            var model = new RecipeValuesModel(values);
            var actions = new List<NotifyCollectionChangedAction>();
            model.CollectionChanged += (s, e) => actions.Add(e.Action);

            model[1].Value = "2";
            model.AddValue();
            model.DeleteValue(0);

            Assert.Equal(new[] { "2" }, values.Select(v => v.Value));
            Assert.Equal("Reset Reset", string.Join(" ", actions));
        }
    }
}
