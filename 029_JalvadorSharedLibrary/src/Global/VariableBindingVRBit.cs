/*
 * Binding to one bit of a VR entry; it extends the VR binding with BitIndex, where -1 means unset.
 * The bit comes from BIT_INDEX in a profile or from the sub_index regex group and goes back into
 * the profile in ApplyTo. A bit must be set for the binding to count as complete. Comparison
 * orders by entry index, then bit, counting a plain VR binding as bit 0, which matches the order
 * VariableBindingVR gives.
 */
using System;
using System.Text.RegularExpressions;

namespace Jalvador.SharedLibrary.Global
{
    public class VariableBindingVRBit : VariableBindingVR
    {
        public VariableBindingVRBit(VariableBindingFactory factory)
          : base(factory)
        {
        }

        public int BitIndex
        {
            get { return _bitIndex; }
            // Both BitIndex and IsComplete are announced because completeness depends on the bit;
            // setting the same value raises nothing.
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
            // The base loads the entry index first.
            base.LoadFrom(profile);

            if (string.IsNullOrEmpty(profile))
            {
                BitIndex = -1;
                return;
            }

            try
            {
                // If reading BIT_INDEX throws, the bit is set to -1, meaning unset.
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

            // Without a sub_index group the match fails here, even when the base accepted it.
            if (!result.Groups["sub_index"].Success)
                return false;

            var value = result.Groups["sub_index"].Value;
            // int.Parse throws if the group text is not an integer.
            var bitIndex = int.Parse(value);
            BitIndex = bitIndex;

            return true;
        }

        public override VariableBinding ApplyTo(IBindingTarget var)
        {
            var ret = var.ClearBinding(true);

            string properties = string.Empty;
            // Complete bindings write both values, e.g. VERS=1 INDEX=8 BIT_INDEX=2; otherwise the
            // properties are empty. Unlike the VR base, auto bindings are not skipped here.
            if (IsComplete)
                properties = string.Format("VERS=1 INDEX={0} BIT_INDEX={1}", Index, BitIndex);

            var.ApplyProfile(this, ProfileName, properties, false);
            return ret;
        }

        public override void Accept(IVariableBindingVisitor visitor)
        {
            visitor.VisitVRBit(this);
        }

        public override VariableBinding Clone(GlobalDataManager manager)
        {
            // The bit is copied onto the clone made by the base.
            var clone = base.Clone(manager) as VariableBindingVRBit;
            clone.BitIndex = BitIndex;
            return clone;
        }

        public override string ToGlobalData()
        {
            // Uses the fixed name VR and shows each part on its own, e.g. VR(8).2; a part that is
            // -1 shows the not-set text instead.
            return string.Format("{0}({1}).{2}", "VR", Index != -1 ? Index.ToString() : Properties.Localizable.StrNotSet, BitIndex != -1 ? BitIndex.ToString() : Properties.Localizable.StrNotSet);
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
            // The entry index decides first; bits only break ties.
            if ((rc = this.Index.CompareTo(other.Index)) != 0)
                return rc;

            // A plain VR binding counts as bit 0.
            int bitIndex = 0;
            var var = obj as VariableBindingVRBit;
            if (var != null)
                bitIndex = var.BitIndex;

            return this.BitIndex.CompareTo(bitIndex);
        }

        private int _bitIndex = -1;
    }
}
