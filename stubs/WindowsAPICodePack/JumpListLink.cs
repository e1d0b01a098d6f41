// Stands in for Microsoft.WindowsAPICodePack.Taskbar.JumpListLink (Windows API Code Pack, not served): a task
// that starts a program with arguments.
using Microsoft.WindowsAPICodePack.Shell;

namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public class JumpListLink
    {
        public JumpListLink(string pathValue, string titleValue)
        {
            path = pathValue;
            title = titleValue;
        }

        private readonly string path;

        private readonly string title;

        public string Arguments { get; set; }

        public IconReference IconReference { get; set; }
    }
}
