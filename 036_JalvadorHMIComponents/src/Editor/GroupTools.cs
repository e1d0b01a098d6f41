namespace Jalvador.HMIComponents.Editor
{
    using System.Collections.Generic;
    using System.Linq;

    internal static class GroupTools
    {
        /// <summary>
        /// One spatial object per ungrouped control and one GroupSpatial per outermost group, with
        /// all hosts of the editor that carry that group id, selected or not. The order follows
        /// the selection, so the last entry belongs to the last selected control.
        /// </summary>
        public static List<ISpatialObject> BuildSpatialGroups(IEnumerable<ControlHost> selected, HMIEditor editor)
        {
            var result = new List<ISpatialObject>();
            var processedGroups = new List<string>();
            foreach (var ctrl in selected)
            {
                var groupId = ctrl.OutmostGroupId;
                if (groupId == null)
                {
                    result.Add(ctrl);
                }
                else if (!processedGroups.Contains(groupId))
                {
                    processedGroups.Add(groupId);
                    result.Add(new GroupSpatial(editor.GetAllHosts.OfType<ControlHost>().Where(ch => ch.OutmostGroupId == groupId)));
                }
            }
            return result;
        }
    }
}
