/*
 * Binding to one bit of a table entry; it adds BitIndex to the table binding, with -1 meaning
 * unset. It loads the bit from the BIT_INDEX profile value or the sub_index regex group and writes
 * it back in ApplyTo. It counts as complete only when the base binding is complete and a bit is
 * set. Sorting goes by entry index and then by bit.
 */
using System;
using System.Text.RegularExpressions;

namespace Jalvador.SharedLibrary.Global
{
    public class VariableBindingTableBit : VariableBindingTable
    {
        public VariableBindingTableBit(VariableBindingFactory factory)
          : base(factory)
        {
        }

        public int BitIndex
        {
            get { return _bitIndex; }
            // IsComplete depends on the bit, so both properties are announced; setting an
            // unchanged value raises nothing.
            set
            {
                if (value != _bitIndex)
                {
                    _bitIndex = value;
                    NotifyPropertyChanged("BitIndex");
                    NotifyPropertyChanged("IsComplete");
                }
            }
        }

        public override void LoadFrom(string profile)
        {
            // The base loads the entry index before the bit is read.
            base.LoadFrom(profile);

            if (string.IsNullOrEmpty(profile))
            {
                BitIndex = -1;
                return;
            }

            try
            {
                // If reading BIT_INDEX throws, the bit becomes -1.
                BitIndex = VariableBinding.ParseProfileValue(profile, "BIT_INDEX");
            }
            catch (Exception)
            {
                BitIndex = -1;
            }
        }

        public override bool LoadFrom(Match result)
        {
            if (!base.LoadFrom(result))
                return false;

            // A match without a sub_index group is rejected, even if the base accepted it.
            if (!result.Groups["sub_index"].Success)
                return false;

            var value = result.Groups["sub_index"].Value;
            // int.Parse throws on text that is not an integer.
            var bitIndex = int.Parse(value);
            BitIndex = bitIndex;
            return true;
        }

        public override VariableBinding ApplyTo(IBindingTarget var)
        {
            var ret = var.ClearBinding(true);

            string properties = string.Empty;
            // Incomplete bindings store empty properties; complete ones store both values, e.g.
            // VERS=1 INDEX=5 BIT_INDEX=3.
            if (IsComplete)
                properties = string.Format("VERS=1 INDEX={0} BIT_INDEX={1}", Index, BitIndex);

            var.ApplyProfile(this, ProfileName, properties, false);
            return ret;
        }

        public override void Accept(IVariableBindingVisitor visitor)
        {
            visitor.VisitTableBit(this);
        }

        public override VariableBinding Clone(GlobalDataManager manager)
        {
            // The base clone is cast back to this type and receives the bit.
            var clone = base.Clone(manager) as VariableBindingTableBit;
            clone.BitIndex = BitIndex;
            return clone;
        }

        public override string ToGlobalData()
        {
            // Uses the fixed name TABLE and shows each part on its own. For example, Index 5 with
            // no bit gives TABLE(5). followed by the not-set text.
            return string.Format("{0}({1}).{2}", "TABLE", Index != -1 ? Index.ToString() : Properties.Localizable.StrNotSet, BitIndex != -1 ? BitIndex.ToString() : Properties.Localizable.StrNotSet);
        }

        public override string ToString()
        {
            return string.Format("{0}({1}).{2}", ProfileName, Index != -1 ? Index.ToString() : Properties.Localizable.StrNotSet, BitIndex != -1 ? BitIndex.ToString() : Properties.Localizable.StrNotSet);
        }

        public override string ToString(bool localized)
        {
            return ToString();
        }

        public override bool IsComplete => base.IsComplete && BitIndex != -1;

        public override int CompareTo(object obj)
        {
            if (obj == null)
                return 1;

            int rc;
            VariableBinding other = obj as VariableBinding;
            // The entry index decides first; bits are compared only when the indexes are equal.
            if ((rc = this.Index.CompareTo(other.Index)) != 0)
                return rc;

            // A binding of another type, which has no bit, is treated as bit 0.
            int bitIndex = 0;
            var var = obj as VariableBindingTableBit;
            if (var != null)
                bitIndex = var.BitIndex;

            return this.BitIndex.CompareTo(bitIndex);
        }

        private int _bitIndex = -1;
    }
}
