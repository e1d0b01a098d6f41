/*
 * Represents "no binding" as a single shared instance. It writes an empty profile name and
 * profile, ignores loading, clones to itself, and counts as complete so it never shows as unset.
 * The checker visits it without adding any issue.
 */
#region NameSpaces;

using Jalvador.PlugIns.IEC61131_3.Factories;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IEC61131_3.Properties;

#endregion

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class VariableBindingNone : VariableBinding
    {
        /// <summary>
        /// Created once; the private constructor prevents any other instance, so every holder of a
        /// None binding shares this object.
        /// </summary>
        static
        VariableBindingNone
            _instance = new VariableBindingNone();

        private
        VariableBindingNone()
            : base(VariableBindingFactory.None)
        {

        }

        public
        static
        VariableBindingNone
            Instance
        {
            get { return (_instance); }
        }

        public
        override
        void
            LoadFrom(string profile)
        {
        }

        public
        override
        VariableBinding
            ApplyTo(IBindingTarget var)
        {
            return var.ApplyBinding(this, string.Empty, string.Empty);
        }

        public
        override
        void
            Accept(IVariableBindingVisitor visitor)
        {
            visitor.VisitNone(this);
        }

        public
        override
        VariableBinding
            Clone(IProject project)
        {
            return (this); // single instance throughout the entire application
        }

        public
        override
        string
            ToString()
        {
            return string.Empty;
        }

        public
        override
        bool
            IsComplete
        {
            // Always complete, since there is no index to set.
            get { return (true); }
        }
    }
}
