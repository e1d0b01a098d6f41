/*
 * Holds an immutable description of one variable's binding, data type, dimensions and string
 * length. Its Members list nests further instances, so a structured variable forms a tree.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    public class VariableBindingInfo
    {
        public string VariableName { get; }

        public string Binding { get; }

        public string DataType { get; }

        public string Dimensions { get; }

        public int StringLength { get; }

        /// <summary>
        /// Stores the passed reference as given, so a null stays null and later changes to the
        /// source collection show through.
        /// </summary>
        public IEnumerable<VariableBindingInfo> Members { get; }

        public VariableBindingInfo(string variableName, string binding, string dataType, string dimensions, int stringLength, IEnumerable<VariableBindingInfo> members)
        {
            VariableName = variableName;
            Binding = binding;
            DataType = dataType;
            Dimensions = dimensions;
            StringLength = stringLength;
            Members = members;
        }
    }
}
