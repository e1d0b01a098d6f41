namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Kinds of a program variable entry (EDPROG.VariableEntry.type) that stand for a module: a
    /// module variable is always an array whose elements are reached through indices, declared
    /// with or without initial values.
    /// </summary>
    public static class COLSET
    {
        public static class Type_t
        {
            public const EDPROG.VariableType MODULE = (EDPROG.VariableType)6;            // this build's own value
            public const EDPROG.VariableType MODULE_WITH_INIT = (EDPROG.VariableType)7;  // this build's own value
        }
    }
}
