namespace Jalvador.SharedLibrary.Global
{
    /// <summary>
    /// Marks the placeholder row that stands for a new item in a list of global data.
    /// </summary>
    public interface INewItemPlaceHolder
    {
    }
}
