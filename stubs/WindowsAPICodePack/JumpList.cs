// Stands in for Microsoft.WindowsAPICodePack.Taskbar.JumpList (Windows API Code Pack, not served): keeps the
// user tasks it is given; Refresh has no Windows taskbar to show them on.
using System.Collections.Generic;

namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public class JumpList
    {
        private readonly List<JumpListLink> userTasks = new List<JumpListLink>();

        public static JumpList CreateJumpList()
        {
            return new JumpList();
        }

        public void AddUserTasks(params JumpListLink[] tasks)
        {
            userTasks.AddRange(tasks);
        }

        public void Refresh()
        {
        }
    }
}
