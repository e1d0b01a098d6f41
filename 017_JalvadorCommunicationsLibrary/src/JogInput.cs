namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// A jog input of an axis: the input line (-1 none) and whether it is inverted.
    /// </summary>
    public class JogInput
    {
        public int Input = -1;
        public bool Invert;

        public void CopyFrom(JogInput src)
        {
            if (src == null)
            {
                Input = -1;
                Invert = false;
                return;
            }
            Input = src.Input;
            Invert = src.Invert;
        }

        public override bool Equals(object obj)
        {
            var other = obj as JogInput;
            return other != null && other.Input == Input && other.Invert == Invert;
        }

        public override int GetHashCode()
        {
            return Input ^ (Invert ? 0x10000 : 0);
        }
    }
}
