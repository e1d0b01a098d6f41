/*
 * Reports a project item whose type cannot be handled. It keeps the item's name and type and
 * builds its message by formatting them as {0} and {1}, using a localized default format unless
 * one is given. CanBeLoaded is virtual so that subclasses can report a different value.
 */
using System;
using Localizable = Jalvador.SharedLibrary.Properties.Localizable;

namespace Jalvador.SharedLibrary
{
    public class ProjectItemUnsupportedTypeException : ApplicationException
    {
        public string ItemType { get; private set; }
        public string ItemName { get; private set; }

        public virtual bool CanBeLoaded { get { return true; } }
        public ProjectItemUnsupportedTypeException (string itemName, string itemType) : this(itemName, itemType, Localizable.StrUnknownItem_0_of_type_1) { }
        public ProjectItemUnsupportedTypeException (string itemName, string itemType, string formatString) : base (string.Format (formatString, itemName, itemType))
        {
            ItemName = itemName;
            ItemType = itemType;
        }
    }
}
