using System;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// A binding index (or bit index) outside the range the controller has for the binding's kind.
    /// The description is formatted with the variable, the index and the first and last index of
    /// the range.
    /// </summary>
    public class CI_BindingIndexOutOfRange : CI_BindingIssueBase
    {
        private readonly Tuple<int, int> _range;
        private readonly string _format;

        public CI_BindingIndexOutOfRange(IBindingTarget var, VariableBinding binding)
            : this(var, binding, BindingIndexRangeHelper.GetIndexRange(binding, var?.Controller), Localizable.CI_BindingIndexOutOfRange_Description)
        {
        }

        public CI_BindingIndexOutOfRange(IBindingTarget var, VariableBinding binding, Tuple<int, int> range, string format)
            : base(var, binding, true)
        {
            _range = range;
            _format = format;
        }

        /// <summary>
        /// The bit index for the bit-range message, the binding index otherwise.
        /// </summary>
        private int Index
        {
            get
            {
                if (_format == Localizable.CI_BindingBitIndexOutOfRange_Description)
                {
                    if (_binding is VariableBindingVRBit)
                        return (_binding as VariableBindingVRBit).BitIndex;
                    if (_binding is VariableBindingTableBit)
                        return (_binding as VariableBindingTableBit).BitIndex;
                }
                return _binding.Index;
            }
        }

        public override string Description
        {
            get
            {
                if (_var == null || _binding == null)
                    return string.Empty;
                return string.Format(_format, _var.VariablePath, Index,
                                     _range != null ? _range.Item1 : 0, _range != null ? _range.Item2 : 0);
            }
        }

        public override string ResolveAction
        {
            get { return Localizable.CI_BindingIndexOutOfRange_Action; }
        }
    }
}
