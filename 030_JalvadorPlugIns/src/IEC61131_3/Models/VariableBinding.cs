// This is the base class for all Variable Bindings
// It does provide the core functionality required by all
// variable bindings in terms of load and save
// The factory class to instantiate this class is VariableBindingFactory
#region NameSpaces
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IEC61131_3.Factories;
using Jalvador.PlugIns.IEC61131_3.Properties;
#endregion

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Abstract base for variable bindings. It holds one integer Index that is parsed from and
    /// written to a space-separated profile string, and it exposes the factory's descriptive
    /// values. It also records the compatibility issues that CheckBinding finds, and it dispatches
    /// to a visitor through Accept.
    /// </summary>
    public abstract class VariableBinding :  NotifyPropertyChangedBase, IComparable
    {
        /// <summary>
        /// Sentinel meaning "no index". IsComplete compares Index with it, and subclasses reuse it
        /// for other unset values such as BitIndex.
        /// </summary>
        public
        const int InvalidPointIndex = -1;
        /// <summary>
        /// Private copy of the last check's issues, or null. It is never left as an empty list, so
        /// HasIssues only needs a null test.
        /// </summary>
        private
        List<CompatibilityIssue> _issues = null;
        /// <summary>
        /// Shared factory that supplies the title, image, profile name, type and class. Every
        /// descriptive property below reads from it, so bindings from the same factory report the
        /// same values.
        /// </summary>
        protected
        VariableBindingFactory
            _factory;

        #region Construction / Factory / general properties

        /// <summary>
        /// The factory passed here fixes every descriptive property for the life of the binding,
        /// since none of those properties has a setter.
        /// </summary>
        protected
        VariableBinding(VariableBindingFactory factory)
        {
            _factory = factory;
        }

        public
        ResourceKey
            ImageKey
        {
            get { return (_factory.ImageKey); }
        }

        public
        string
            Title
        {
            get { return (_factory.Title); }
        }

        public
        string
            ProfileName
        {
            get { return (_factory.ProfileName); }
        }

        public
        BindingType VariableBindingType
        {
            get { return (_factory.VariableBindingType); }
        }

        public
        BindingClass VariableBindingClass
        {
            get { return (_factory.VariableBindingClass); }
        }

        public
        VariableBindingFactory
            Factory
        {
            get { return (_factory); }
        }

        #endregion

        #region Common Properties

        /// <summary>
        /// Starts unset, so a newly constructed binding is incomplete until an index is loaded or
        /// assigned.
        /// </summary>
        private
        int _index = InvalidPointIndex;

        public int Index
        {
            get { return (_index); }
            set
            {
                // Assigning an equal value raises no events. IsComplete is announced as well
                // because it is derived from Index.
                if (value != _index)
                {
                    _index = value;
                    NotifyPropertyChanged("Index");
                    NotifyPropertyChanged("IsComplete");
                }
            }
        }

        #endregion

        #region Profile Load / Save

        /// <summary>
        /// Reads the target's embedded profile. A null target is treated like an empty profile and
        /// leaves the index unset.
        /// </summary>
        public
        void
            LoadFrom(IBindingTarget var)
        {
            var profile = (var != null) ? var.EmbeddedProfile : string.Empty;
            LoadFrom(profile);
        }

        public
        virtual
        void
            LoadFrom(string profile)
        {
            // An empty profile, or one whose INDEX token is missing or not an integer, resets
            // Index to the sentinel instead of throwing. For example, "VERS=1 INDEX=12" sets Index
            // to 12.
            if (string.IsNullOrEmpty(profile))
            {
                Index = InvalidPointIndex;
            }
            else
            {
                try
                {
                    Index = ParseProfileValue(profile, "INDEX");
                }
                catch (Exception)
                { // binding index not set
                    Index = InvalidPointIndex;
                }
            }
        }

        public
        virtual
        VariableBinding
            ApplyTo(IBindingTarget var)
        {
            var index = string.Empty;
            // An incomplete binding writes an empty profile, so reloading it gives back
            // InvalidPointIndex. A complete one writes, for example, "VERS=1 INDEX=4", which
            // LoadFrom parses back to 4.
            if (IsComplete)
            {
                index = string.Format("VERS=1 INDEX={0}", Index);
            }
            return var.ApplyBinding(this, ProfileName, index);
        }

        public
        virtual
        VariableBinding
            Clone(IProject project)
        {
            // A fresh binding for the same profile name is made through the factory for the given
            // project, and only Index is copied. Subclasses with more state override this to copy
            // that state too.
            var clone = Factory.CreateBinding(ProfileName, project);
            clone.Index = Index;

            return clone;
        }

        public virtual bool IsComplete
        {
            // Subclasses override this when they need more than an index (VRBit) or no index at
            // all (None, Unknown).
            get { return (Index != InvalidPointIndex); }
        }

        #endregion

        #region Binding Issues

        public
        bool
            HasIssues
        {
            // True only after a check has found at least one issue, in which case Issues is
            // non-null.
            get { return (_issues != null); }
        }

        public
        IEnumerable<CompatibilityIssue>
            Issues
        {
            get { return (_issues); }
        }

        /// <summary>
        /// Called only from CheckBinding with the list a check returned. Change events are raised
        /// whenever issues are stored and when existing issues are cleared, but not when there were
        /// none before and none now.
        /// </summary>
        private
        void
            SetIssues(IEnumerable<CompatibilityIssue> issues)
        {
            if ((issues != null) && (issues.Count() > 0))
            {
                // Copies the items into a new list, so the stored issues do not share the
                // checker's list.
                _issues = new
                List<CompatibilityIssue>();
                _issues.AddRange(issues);

                NotifyPropertyChanged("HasIssues");
                NotifyPropertyChanged("Issues");
            }
            else
            {
                if (_issues != null)
                {
                    _issues = null;

                    NotifyPropertyChanged("HasIssues");
                    NotifyPropertyChanged("Issues");
                }
            }
        }

        #endregion

        #region Profile Parsing

        /// <summary>
        /// Returns the integer after the first space-separated token that starts with the key, once
        /// '=' characters and whitespace are stripped. For "VERS=1 INDEX=5 BIT_INDEX=3", key
        /// "INDEX" gives 5 and "BIT_INDEX" gives 3. An empty profile or a missing token throws
        /// ApplicationException, and a non-numeric value throws from int.Parse; callers catch these
        /// and fall back to InvalidPointIndex.
        /// </summary>
        public static
        int
            ParseProfileValue(string profile, string value)
        {
            if (string.IsNullOrEmpty(profile))
            {
                throw new ApplicationException(Localizable.StrEmptyProfile);
            }

            foreach (var token in profile.Split(' '))
            {
                // Matching is by prefix and the first matching token wins, so the order of keys in
                // the profile matters whenever one key is a prefix of another token.
                if (token.StartsWith(value))
                {
                    return int.Parse(token.Substring(value.Length).Trim('=').Trim());
                }
            }

            throw new ApplicationException(Localizable.StrTokenNotFound);
        }

        #endregion

        #region Checking

        /// <summary>
        /// Visitor that collects compatibility issues for one target and controller. Each Visit
        /// method starts from the general checks and then adds the checks for its binding kind.
        /// </summary>
        private
        class
            VariableBindingCheck : IVariableBindingVisitor
        {
            private
            IBindingTarget _var = null;
            private
            IController _controller = null;
            private
            List<CompatibilityIssue> _issues = new List<CompatibilityIssue>();

            public
            VariableBindingCheck(IBindingTarget var, IController controller)
            {
                _var = var;
                _controller = controller;
            }

            public
            IEnumerable<CompatibilityIssue>
                Check(VariableBinding binding)
            {
                // The list is cleared so one checker can be reused. The list returned is this
                // internal one, which CheckBinding then copies through SetIssues.
                _issues.Clear();

                if (binding != null)
                {
                    binding.Accept(this);
                }
                // Returns null rather than an empty sequence, matching the meaning of HasIssues.
                return (_issues.Count > 0) ? _issues : null;
            }

            private
            void
            CheckForStaticBinding()
            {
                if (_var != null)
                {
                    // Bindings on variables in structure, UDFB or subprogram groups are reported.
                    // This reads _var.Group without a null test.
                    if (_var.Group.IsStructure ||
                        _var.Group.IsUDFBGroup ||
                        _var.Group.IsSubProgGroup)
                    {
                        _issues.Add(new CI_StaticBinding(_var));
                    }
                }
            }

            private
            void
            CheckForIncompleteBinding(VariableBinding binding)
            {
                // Runs only for an incomplete binding. Its index is compared with the inclusive
                // range from BindingIndexRangeHelper, and an index outside that range is reported
                // as not set, for example the sentinel -1 against a range starting at 0.
                if ((_var != null) &&
                    (binding != null) &&
                    !binding.IsComplete)
                {
                    var range = BindingIndexRangeHelper.GetIndexRange(binding, _var.Controller);
                    if (binding.Index < range.Item1 ||
                        binding.Index > range.Item2)
                    {
                        _issues.Add(new CI_BindingIndexNotSet(_var, binding, range.Item1, range.Item2));
                    }
                }
            }

            private
            void
            CheckForComplexType()
            {
                if ((_var != null) && !_var.CanHaveBinding)
                {
                    _issues.Add(new CI_NotSupportedTypeForBinding(_var));
                }
            }

            /// <summary>
            /// The order of these three checks sets the order of issues in the result.
            /// </summary>
            private
            void
            GeneralCheck(VariableBinding binding)
            {
                CheckForStaticBinding();
                CheckForComplexType();
                CheckForIncompleteBinding(binding);
            }

            /// <summary>
            /// A None binding gets no checks, so its result is null.
            /// </summary>
            void
            IVariableBindingVisitor.VisitNone(VariableBindingNone vb)
            {

            }
            void
            IVariableBindingVisitor.VisitIO(VariableBindingIO io)
            {
                // The general checks run first. The mode-specific checks below apply only to a
                // binding that has a point index.
                GeneralCheck(io);

                // check point index
                if (io.IsComplete)
                {
                    if (_controller != null)
                    {
                        // Readout mode is reported when the controller does not support it.
                        // ValidateIndex may still add one more issue for the same point.
                        if (!VariableBindingFactory.DigitalOutputReadout.IsSupportedBy(_controller) &&
                                io.Mode.Mode == VariableBindingIO.IOModeID.DigitalOutputReadout)
                        {
                            _issues.Add(new CI_NotSupportedIOMode(_var, io.Mode.ModeName));
                        }

                        var issue = io.Mode.ValidateIndex(_var, io, _controller);
                        if (issue != null)
                        {
                            _issues.Add(issue);
                        }
                    }

                    // unsupported mode?
                    if (io.Mode.Mode == VariableBindingIO.IOModeID.Unknown)
                    {
                        // This check runs even without a controller. ModeValue carries the raw
                        // mode number stored when the binding was constructed.
                        _issues.Add(new CI_NotSupportedIOMode(_var, io.ModeValue));
                    }
                }

            }

            void
            IVariableBindingVisitor.VisitTable(VariableBindingTable t)
            {
                GeneralCheck(t);

                // check range
                if (t.IsComplete && (_controller != null))
                {
                    // Bounds are inclusive: with a range of 0 to 99, Index 99 passes and 100 is
                    // reported. The check runs only when the binding is complete and a controller
                    // is given.
                    var range = BindingIndexRangeHelper.GetIndexRange(t, _controller);
                    if (t.Index < range.Item1 ||
                        t.Index > range.Item2)
                    {
                        _issues.Add(new CI_BindingIndexOutOfRange(_var, t));
                    }
                }
            }

            void
            IVariableBindingVisitor.VisitVR(VariableBindingVR vr)
            {
                GeneralCheck(vr);
                // check range
                if (vr.IsComplete && (_controller != null))
                {
                    // Uses the same inclusive bounds and conditions as the table check.
                    var range = BindingIndexRangeHelper.GetIndexRange(vr, _controller);
                    if (vr.Index < range.Item1 ||
                        vr.Index > range.Item2)
                    {
                        _issues.Add(new CI_BindingIndexOutOfRange(_var, vr));
                    }
                }
            }

            /// <summary>
            /// Runs all the VR checks first, so the general checks happen only once. The bit index
            /// is then checked against the sub-index range, and unlike the index check this runs
            /// whether or not the binding is complete or a controller was given.
            /// </summary>
            void
            IVariableBindingVisitor.VisitVRBit(VariableBindingVRBit vr)
            {
                ((IVariableBindingVisitor)this).VisitVR(vr);

                // check range
                var range = BindingIndexRangeHelper.GetSubIndexRange(vr, _controller);
                if (vr.BitIndex < range.Item1 ||
                    vr.BitIndex > range.Item2)
                {
                    _issues.Add(new CI_BindingIndexOutOfRange(_var, vr,
                        range, Localizable.CI_BindingBitIndexOutOfRange_Description));
                }

            }

            void
            IVariableBindingVisitor.VisitGlobal(VariableBindingGlobal global)
            {
                // The support test runs even when _controller is null. The issue carries the
                // binding's profile name.
                GeneralCheck(global);

                // supported ?
                if (!VariableBindingFactory.Global.IsSupportedBy(_controller))
                {
                    _issues
                       .Add(new CI_BindingTypeNotSupported(_var
                                , global.Factory.ProfileName
                                , false
                                , Localizable.StrGlobalBindingNotSupportedByController));
                }
            }
            void
            IVariableBindingVisitor.VisitUnknown(VariableBindingUnknown u)
            {
                // An unknown binding always gets an UnknownBindingType issue, so its check never
                // returns null.
                GeneralCheck(u);

                // binding type unknown
                _issues.Add(new CI_UnknownBindingType(_var, u.EmbeddedProfileName));
            }
        }

        /// <summary>
        /// Reads the binding from the target itself, so the target must not be null.
        /// </summary>
        public
        static
        IEnumerable<CompatibilityIssue>
            CheckBinding(IBindingTarget var, IController controller)
        {
            return CheckBinding(var, var.Binding, controller);
        }

        public
        static
        IEnumerable<CompatibilityIssue>
            CheckBinding(IBindingTarget var, VariableBinding b, IController controller)
        {
            IEnumerable<CompatibilityIssue> issues = null;

            // A new checker is created for each call, so results for different targets never share
            // state.
            var check = new VariableBindingCheck(var, controller);
            // With no binding, nothing is checked and null is returned.
            if (b != null)
            {
                issues = check.Check(b);
                // Stores the result on the binding, so HasIssues and Issues reflect the latest
                // check.
                b.SetIssues(issues);
            }

            return issues;
        }

        #endregion

        /// <summary>
        /// Each subclass calls its own Visit method, which is how the checker selects the checks
        /// for a binding kind.
        /// </summary>
        public abstract void Accept(IVariableBindingVisitor visitor);

        /// <summary>
        /// Orders bindings by Index, with null sorting before any binding. For example, Index 3
        /// compared with Index 7 gives a negative result.
        /// </summary>
        public
        virtual
        int
            CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            var o2 = obj as VariableBinding;
            return (this.Index.CompareTo(o2.Index));
        }
    }
}
