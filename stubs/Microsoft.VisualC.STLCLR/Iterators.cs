// Stands in for Microsoft.VisualC.STLCLR's generic iterator interfaces (Microsoft.VisualC.StlClr.Generic):
// only the members that 005's cliext iterators implement.
namespace Microsoft.VisualC.StlClr.Generic
{
    /// <summary>
    /// What every STL/CLR iterator offers: its position (bias) in a container, and a step forward.
    /// </summary>
    public interface IBaseIterator<TValue>
    {
        int get_bias();
        object get_node();
        bool valid();
        object container();
        void next();
    }

    public interface IInputIterator<TValue> : IBaseIterator<TValue>
    {
        bool equal_to(IInputIterator<TValue> _Right);
        ref TValue get_cref();
    }

    public interface IOutputIterator<TValue> : IBaseIterator<TValue>
    {
        ref TValue get_ref();
    }

    public interface IBidirectionalIterator<TValue> : IInputIterator<TValue>, IOutputIterator<TValue>
    {
        void prev();
    }

    public interface IRandomAccessIterator<TValue> : IBidirectionalIterator<TValue>
    {
        int move(int _Offset);
        int distance(IRandomAccessIterator<TValue> _Right);
        bool less_than(IRandomAccessIterator<TValue> _Right);
    }
}
