/*
 * Binding to a VR index that uses the base profile format. The protected constructor lets VRBit
 * pass its own factory while sharing the VR checks and ordering.
 */
#region Namespaces

using System;
using Jalvador.PlugIns.IEC61131_3.Factories;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IEC61131_3.Properties;

#endregion

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class VariableBindingVR : VariableBinding
    {
        protected
        VariableBindingVR(VariableBindingFactory factory)
            : base(factory)
        {
        }

        public
            VariableBindingVR()
            : this(VariableBindingFactory.VR)
        {
        }

        public
        override
        void
            Accept(IVariableBindingVisitor visitor)
        {
            visitor.VisitVR(this);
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
            return string.Format("{0}({1})", this.ProfileName, this.IsComplete ? this.Index.ToString() : Localizable.StrNotSet);
        }

        public
        override
        int
            CompareTo(object obj)
        {
            // Orders by Index first. On a tie with a VRBit, 0 is compared with its bit index, so
            // VR(5) comes before VR(5).3 and equals VR(5).0.
            var index = base.CompareTo(obj);
            if (index != 0)
            {
                return (index);
            }

            var v2 = obj as VariableBindingVRBit;
            if (v2 != null)
            {
                // VR before VR.BIT !
                return (0.CompareTo(v2.BitIndex));
            }
            return (0);
        }
    }
}
