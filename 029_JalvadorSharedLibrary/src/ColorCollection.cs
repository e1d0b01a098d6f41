/*
 * Keeps an observable list of distinct colors: Add skips any color already present, and AddMany
 * feeds each color through that check, keeping the first occurrence.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Media;


namespace Jalvador.SharedLibrary
{
    public class ColorCollection : ObservableCollection<Color>
    {
        public ColorCollection() : base() { }

        public new void Add(Color c)
        {
            if (!Contains(c))
                base.Add(c);
        }

        public void AddMany(IEnumerable<Color> colorsInUse)
        {
            foreach (var c in colorsInUse)
                Add(c);
        }
    }
}
