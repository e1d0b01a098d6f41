namespace Jalvador.HMIComponents.Editor
{
    using System.Collections.Generic;

    /// <summary>
    /// A group of controls on a page, referenced by its id from each member's GroupMembership,
    /// with the property aliases the group offers. A member's ids are written to the design
    /// joined by GroupReferenceDelimiterStr (the ids are GUIDs, see PageHost.GenerateGroupId).
    /// </summary>
    public class Group
    {
        public const string GroupReferenceDelimiterStr = ";";
        public static readonly char[] GroupReferenceDelimiter = GroupReferenceDelimiterStr.ToCharArray();

        public Group(PageHost page, string id)
        {
            Page = page;
            Id = id;
        }

        public PageHost Page { get; private set; }

        public string Id { get; private set; }

        public List<PropertyAlias> Aliases { get; } = new List<PropertyAlias>();

        /// <summary>
        /// Whether the group with this id is suspended, so that its members act on their own
        /// (ControlHost.OutmostGroupId skips it). This editor suspends no group.
        /// </summary>
        public static bool CheckSuspended(string groupId)
        {
            return false;
        }
    }
}
