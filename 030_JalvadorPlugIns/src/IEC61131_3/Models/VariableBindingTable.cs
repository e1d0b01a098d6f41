/*
 * Table binding that adds only its factory and visitor call to the base. It loads and writes
 * "VERS=1 INDEX=n", and the checker's table visit range-checks it.
 */
#region Namespaces

using System;
using Jalvador.PlugIns.IEC61131_3.Factories;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IEC61131_3.Properties;

#endregion

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class VariableBindingTable : VariableBinding
    {
        public
            VariableBindingTable()
            : base(VariableBindingFactory.TABLE)
        {
        }
        public
        override
        void
            Accept(IVariableBindingVisitor visitor)
        {
            visitor.VisitTable(this);
        }

        /// <summary>
        /// Return a string representation of the binding.
        /// </summary>
        /// <returns> String rep. </returns>
        public
        override
        string
            ToString()
        {
            // Shows, for example, "<profile name>(4)", or the not-set text when Index is -1.
            return string.Format("{0}({1})", this.ProfileName, this.IsComplete ? this.Index.ToString() : Localizable.StrNotSet);
        }

    }
}
