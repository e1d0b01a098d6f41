// Stands in for Npoi.Mapper's ColumnAttribute (not served): the column header a property is written under.
using System;

namespace Npoi.Mapper.Attributes
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ColumnAttribute : Attribute
    {
        public ColumnAttribute(string name)
        {
            Name = name;
        }

        /// <summary>The column header; null means the property's own name.</summary>
        public string Name { get; set; }
    }
}
