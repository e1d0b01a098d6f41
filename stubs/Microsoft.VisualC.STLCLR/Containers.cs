// Stands in for Microsoft.VisualC.STLCLR's IRandomAccessContainer<T> and ContainerRandomAccessIterator<T>:
// only what 005's cliext.TypeInfoIterator converts to and reads back (container and offset).
namespace Microsoft.VisualC.StlClr.Generic
{
    /// <summary>
    /// A container whose elements are reached by position.
    /// </summary>
    public interface IRandomAccessContainer<TValue>
    {
    }

    /// <summary>
    /// A position (bias) in a random-access container.
    /// </summary>
    public class ContainerRandomAccessIterator<TValue>
    {
        private IRandomAccessContainer<TValue> _Mycont;
        private int _Myoffset;

        public ContainerRandomAccessIterator(IRandomAccessContainer<TValue> _Cont, int _Offset)
        {
            _Mycont = _Cont;
            _Myoffset = _Offset;
        }

        public object container()
        {
            return _Mycont;
        }

        public int get_bias()
        {
            return _Myoffset;
        }
    }
}
