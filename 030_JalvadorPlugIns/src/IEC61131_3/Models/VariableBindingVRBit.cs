/*
 * Extends the VR binding with a bit index, stored in the profile as BIT_INDEX beside INDEX. It is
 * complete only when both are set, clones both, and sorts after its VR index by bit. The checker
 * runs the VR checks on it first and then checks the bit against a sub-index range.
 */
#region Namespaces

using System;
using Jalvador.PlugIns.IEC61131_3.Factories;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IEC61131_3.Properties;

#endregion

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class VariableBindingVRBit : VariableBindingVR
    {
        /// <summary>
        /// Starts unset like Index, so a new binding is incomplete.
        /// </summary>
        private
        int
            _bitIndex = InvalidPointIndex;

        public
            VariableBindingVRBit()
            : base(VariableBindingFactory.VRBit)
        {
        }

        public
        int
            BitIndex
        {
            get { return (_bitIndex); }
            set
            {
                // IsComplete is announced too, since it now depends on the bit as well as the
                // index.
                if (value != _bitIndex)
                {
                    _bitIndex = value;
                    NotifyPropertyChanged("BitIndex");
                    NotifyPropertyChanged("IsComplete");
                }
            }
        }

        public
        override
        void
            LoadFrom(string profile)
        {
            // base adds the INDEX
            base.LoadFrom(profile);

            // Parsed independently of INDEX, which base.LoadFrom has already read. "VERS=1 INDEX=5
            // BIT_INDEX=3" gives Index 5 and BitIndex 3, and a profile lacking BIT_INDEX leaves
            // only the bit unset.
            if (string.IsNullOrEmpty(profile))
            {
                BitIndex = InvalidPointIndex;
            }
            else
            {
                try
                {
                    BitIndex = ParseProfileValue(profile, "BIT_INDEX");
                }
                catch (Exception)
                { // BIT INDEX NOT SET
                    BitIndex = InvalidPointIndex;
                }
            }
        }

        public
        override
        VariableBinding
            ApplyTo(IBindingTarget var)
        {
            var profile = string.Empty;

            // Writes nothing unless both values are set, so a half-set binding reloads with both
            // values unset.
            if (IsComplete)
            {
                profile = string.Format("VERS=1 INDEX={0} BIT_INDEX={1}", Index, BitIndex);
            }
            return var.ApplyBinding(this, ProfileName, profile);
        }

        public
        override
        void
            Accept(IVariableBindingVisitor visitor)
        {
            visitor.VisitVRBit(this);
        }

        public
        override
        VariableBinding
            Clone(IProject project)
        {
            // The base copies Index into a new factory-made binding, and the bit is then copied
            // onto it.
            var clone = (base.Clone(project) as VariableBindingVRBit);
            clone.BitIndex = BitIndex;
            return (clone);
        }

        public
        override
        string
            ToString()
        {
            // Each part is shown separately, such as "<profile name>(5).3", with the not-set text
            // for any part that is -1.
            return (string.Format("{0}({1}).{2}",
                        ProfileName,
                        Index != InvalidPointIndex ? Index.ToString() : Localizable.StrNotSet,
                        BitIndex != InvalidPointIndex ? BitIndex.ToString() : Localizable.StrNotSet));
        }

        /// <summary>
        /// Gets a value indicating whether is complete.
        /// </summary>
        public
        override
        bool
            IsComplete
        {
            get { return (base.IsComplete && (BitIndex != InvalidPointIndex)); }
        }

        public
        override
        int
            CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            var o2 = obj as VariableBinding;

            // Index decides first. On a tie, a plain VR counts as bit 0, so VRBit(5).3 sorts after
            // VR(5), which matches VR.CompareTo.
            var retval = this.Index.CompareTo(o2.Index);
            if (retval != 0)
            {
                return (retval);
            }

            var bit = 0;
            var v2 = obj as VariableBindingVRBit;
            if (v2 != null)
            {
                bit = v2.BitIndex;
            }

            return (this.BitIndex.CompareTo(bit));
        }
    }
}
