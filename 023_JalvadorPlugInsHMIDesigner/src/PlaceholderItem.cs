namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// An entry of a list that stands for no item of it, such as "New category..." ahead of the
    /// categories; it shows its value.
    /// </summary>
    public class PlaceholderItem<T>
    {
        public PlaceholderItem(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }

        public override string ToString()
        {
            return Value?.ToString() ?? string.Empty;
        }
    }
}
