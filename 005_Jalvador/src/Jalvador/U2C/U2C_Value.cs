namespace Jalvador.U2C
{
    /// <summary>
    /// Value of a native property whose type has no managed counterpart: it is kept as the text the
    /// native runtime gives. Each such native type gets a dynamic subclass named after it.
    /// </summary>
    public class U2C_Value
    {
        public string _stringValue;

        public U2C_Value()
        {
        }

        public override string ToString()
        {
            return _stringValue;
        }
    }
}
