/*
 * Holds an error description with a clearable flag, and checks whether an equal error already
 * appears in a collection.
 */
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.SharedLibrary
{
    public class WatchVariableEntryError
    {
        public WatchVariableEntryError(string description, bool canBeCleared)
        {
            Description = description;
            CanBeCleared = canBeCleared;
        }
        public bool IsWithing(IEnumerable<WatchVariableEntryError> errors)
        {
            // Matches by reference or by case-insensitive description, so "Bad" and "bad" count as
            // equal; CanBeCleared is not compared.
            return errors.FirstOrDefault(v => v == this || string.Compare(v.Description, this.Description, true) == 0) != null;
        }
        public string Description { get; private set; }
        public bool CanBeCleared { get; private set; }
    }
}
