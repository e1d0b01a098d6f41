using System.Windows.Media;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// The brushes the property grid of the page editor shows values with: a value that does not
    /// fit, and a value not set yet.
    /// </summary>
    public sealed class HMIResourceDictionary_PropertyGrid
    {
        private static readonly HMIResourceDictionary_PropertyGrid s_instance = new HMIResourceDictionary_PropertyGrid();

        public static HMIResourceDictionary_PropertyGrid Instance { get { return s_instance; } }

        private HMIResourceDictionary_PropertyGrid()
        {
            BrushWrongValue = Freeze(new SolidColorBrush(Colors.Red));
            BrushUnsetValue = Freeze(new SolidColorBrush(Colors.Gray));
        }

        private static Brush Freeze(Brush b)
        {
            b.Freeze();
            return b;
        }

        /// <summary>Text of a value that names nothing that exists.</summary>
        public Brush BrushWrongValue { get; private set; }

        /// <summary>Text shown in place of a value not set yet.</summary>
        public Brush BrushUnsetValue { get; private set; }
    }
}
