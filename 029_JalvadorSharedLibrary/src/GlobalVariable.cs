namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Describes a single global variable, the code line and column where it is defined as well as the library (bas file)
    /// </summary>
    public class GlobalVariable : CodeLabel
    {
        /// <summary>
        /// Line and column locate the GLOBAL definition in the item passed to the base class.
        /// </summary>
        public GlobalVariable(int line, int column, string name, string value, IProjectItem item) : base(item)
        {
            Line = line;
            Column = column;
            Name = name;
            Value = value;
        }

        public string Value { get;  }

        /// <summary>
        /// Rebuilt on each read, e.g. "GLOBAL SPEED = 10".
        /// </summary>
        public override string Description { get => string.Format("GLOBAL {0} = {1}", Name, Value); }
    }
}
