namespace Jalvador.HMIComponents.Editor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The groups of a page (PageHost.Groups).
    /// </summary>
    public class GroupCollection : List<Group>
    {
        /// <summary>
        /// The group with this id, or null.
        /// </summary>
        public Group this[string id]
        {
            get { return this.FirstOrDefault(g => string.Equals(g.Id, id, StringComparison.Ordinal)); }
        }
    }
}
