/*
 * Carries the name an item had before a rename; it is set once by the constructor and is read-only
 * afterwards.
 */
using Jalvador.SharedLibrary;
using System.Runtime.CompilerServices;
using Jalvador.BaseLib;

namespace  Jalvador.PlugIns.RecipeSupport
{
    public class NameChangingArgs
    {
        public NameChangingArgs(string oldName)
        {
            OldName = oldName;
        }

        public string OldName { get;  }
    }
}
