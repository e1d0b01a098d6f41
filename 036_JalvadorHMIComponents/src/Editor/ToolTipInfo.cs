/*
 * Immutable pair of a tooltip title and its content, both set only by the constructor.
 */
namespace Jalvador.HMIComponents.Editor
{
    public struct ToolTipInfo
    {
        public string Title { get; }
        public string Content { get; }

        public ToolTipInfo(string title, string content)
        {
            Title = title;
            Content = content;
        }
    }
}
