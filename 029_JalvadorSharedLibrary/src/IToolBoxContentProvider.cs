namespace Jalvador.SharedLibrary
{
    using System.Windows;

    /// <summary>
    /// Something which provides tool box content
    /// </summary>
    public interface IToolBoxContentProvider
    {
        /// <summary>
        /// Useful if you don't want to recreate the content eatry time
        /// </summary>
        UIElement ToolBoxContent
        {
            get;
        }

        /// <summary>
        /// Can be anything as long it is the same for the same content
        /// </summary>
        string ToolBoxId
        {
            get;
        }

        /// <summary>
        /// Discards the cached content so it is rebuilt.
        /// </summary>
        void ResetToolBox();
    }
}
