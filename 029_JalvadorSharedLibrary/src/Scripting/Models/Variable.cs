/*
 * A named script variable whose name is fixed and whose value can be replaced.
 */
using System;

namespace Jalvador.SharedLibrary.Scripting.Models
{
    public class Variable
    {
        public Variable(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; set; }

        public override string ToString()
        {
            // Renders as <name>=<value>, or as <name> alone when the value is null or empty.
            if (!String.IsNullOrEmpty(Value))
            {
                return String.Format("<{0}>=<{1}>", Name, Value);
            }
            else
            {
                return String.Format("<{0}>", Name);
            }
        }
    }
}
