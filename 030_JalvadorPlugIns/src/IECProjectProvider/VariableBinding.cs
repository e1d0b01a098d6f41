using System;
using System.Collections.Generic;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.SharedLibrary;
using Jalvador.BaseLib;
using System.Linq;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// Bindings sort by Index through CompareTo; the display data all comes from the factory that
    /// created the binding, so the factory must never be null.
    /// </summary>
    public abstract class VariableBinding : NotifyPropertyChangedBase, IComparable
    {
        public const int InvalidPointIndex = -1;
        /// <summary>
        /// Do not change this field directly!
        /// List of compatibility issues for this binding. Null if those issues are unknown or there are no issues.
        /// </summary>
        private List<CompatibilityIssue> _issues;
        /// <summary>
        /// Helper used to access image, display title and profile name according to binding type.
        /// </summary>
        protected VariableBindingFactory _factory;
        #region Implementation details
        /// <summary>
        /// Let the <param name="visitor"/> visit this binding.
        /// Instances of <see cref="VariableBinding"/> type are created by factory objects and defined unique for a specific
        /// binding type.
        /// In this case this method will invoke the visitor like that: visiotor.VisitIO(this).
        /// </summary>
        /// <param name="visitor">Visitor to consume type specific information.</param>
        public abstract void Accept(IVariableBindingVisitor visitor);
        /// <summary>
        /// Keeps the rule that _issues is either null or non-empty, so HasIssues can simply test
        /// for null. Change events are raised only when the state really changes, except that a new
        /// non-empty set always raises them.
        /// </summary>
        private void SetIssues(IEnumerable<CompatibilityIssue> issues)
        {
            // Count() enumerates the sequence once and AddRange enumerates it again, so a lazily
            // built sequence is walked twice.
            if (issues != null && issues.Count<CompatibilityIssue>() > 0)
            {
                // A fresh list is built instead of keeping the caller's sequence, so later changes
                // to that sequence do not show through Issues.
                _issues = new List<CompatibilityIssue>();
                _issues.AddRange(issues);
                NotifyPropertyChanged("HasIssues");
                NotifyPropertyChanged("Issues");
            }
            else if (_issues != null)
            {
                _issues = null;
                NotifyPropertyChanged("HasIssues");
                NotifyPropertyChanged("Issues");
            }
        }
        #endregion
        #region Public members

        /// <summary>
        /// Assign unique index for this variable binding. Legal range is determined by binding type.
        /// </summary>
        private int _index = InvalidPointIndex;
        protected VariableBinding(VariableBindingFactory factory)
        {
            _factory = factory;
        }

        public Uri Image { get { return _factory.Image; } }
        public string Title { get { return _factory.Title; } }
        public string ProfileName { get { return _factory.ProfileName; } }
        public BindingType VariableBindingType { get { return _factory.VariableBindingType; } }
        public BindingClass VariableBindingClass { get { return _factory.VariableBindingClass; } }
        public VariableBindingFactory Factory { get { return _factory; } }
        public int Index
        {
            get { return _index; }
            set
            {
                    // IsComplete depends on Index, so both change events are raised together.
                    if (value != _index)
                    {
                        _index = value;
                        NotifyPropertyChanged("Index");
                        NotifyPropertyChanged("IsComplete");
                    }
             }
        }

        /// <summary>
        /// Restores this binding's state from a variable.
        /// Uses profile names embedded within the variable.
        /// Whatever this binding is right now is discarded.
        /// </summary>
        /// <param name="var">IEC profiled variable</param>
        public virtual void LoadFrom(ProjectItemVar var)
        {
            // A null variable is treated like one with no embedded profile, which leaves the
            // binding incomplete.
            string profile = var != null ? var.EmbeddedProfile : string.Empty;
            if (string.IsNullOrEmpty(profile))
            {
                Index = InvalidPointIndex;
            }
            else
            {
                // if not all bindings set this is okay to note
                try
                {
                    // A profile without an INDEX token, or with one whose number does not parse,
                    // leaves the binding incomplete instead of failing the load.
                    Index = ParseProfileValue(profile, "INDEX");
                }
                catch (Exception)
                {
                    Index = InvalidPointIndex;
                }
            }

        }
        /// <summary>
        /// Assigns this binding as IEC binding to a variable.
        /// Profile names embedded in the variable will overwrite any profile in that variable.
        /// <param name="var">IEC profiled variable</param>
        /// </summary>
        /// <returns>Binding returned by the variable after the binding has been applied.</returns>
        public virtual VariableBinding ApplyTo(ProjectItemVar var)
        {
            // An incomplete binding is applied with an empty embedded profile, so no INDEX is ever
            // written as -1.
            string embeddedProfiles = string.Empty;
            if (IsComplete)
            {
                // For example, Index 7 gives "VERS=1 INDEX=7", which ParseProfileValue reads back
                // as 7.
                embeddedProfiles = string.Format("VERS=1 INDEX={0}", Index);
            }
            return var.ApplyBinding(this, ProfileName, embeddedProfiles);
        }

        /// <summary>
        /// Clone binding.
        /// </summary>
        /// <param name="project">Future parent project used in case there is a dependency from project to binding.</param>
        /// <returns>Binding object cloned from this one.</returns>
        public virtual VariableBinding Clone(IProject project)
        {
            // The new binding comes from the same factory, so it has the same type, and only Index
            // is copied. Subclasses with more state override this method.
            VariableBinding binding = Factory.CreateBinding(project);
            binding.Index = Index;
            return binding;
        }

        public virtual bool IsComplete 
        {
            get 
            {
                return Index != InvalidPointIndex;
            }
        }
        /// <summary>
        /// True if this binding was checked by reader or writer and it returned only true 
        /// if at least one problem was detected.
        /// </summary>
        public bool HasIssues { get { return _issues != null; } }
        /// <summary>
        /// A list of CompatibilityIssue objects that explain the binding problem in user-friendly way.
        /// </summary>
        public IEnumerable<CompatibilityIssue> Issues { get { return _issues; } }
        #endregion
        /// <summary>
        /// Parses specified value's text out of profile string. Currently parser can handle any number and exactly one number per value.
        /// Value text is expected to start right at the first character after blank character. Value text ends right before the first
        /// blank character.
        /// </summary>
        /// <param name="profile">Profile string.</param>
        /// <param name="value">Value name. Is expected to be immediately followed by = and a number.</param>
        /// <returns>Integer number parsed from the profile string. (For example: INDEX=7 -> ParseProfileValue("INDEX=7", "INDEX") -> 7)</returns>
        public static int ParseProfileValue(string profile, string value)
        {
            // An empty profile and a missing token both throw ApplicationException, and a bad
            // number throws from int.Parse; callers catch these to mean "not set".
            if (string.IsNullOrEmpty(profile)) throw new ApplicationException(Localizable.StrEmptyProfile);
            string[] tokens = profile.Split(' ');
            foreach (string token in tokens)
                if (token.StartsWith(value))
                {
                    string number = token.Substring(value.Length);
                    // Trim only removes '=' from both ends: "INDEX=7" gives "7" and "INDEX==7"
                    // also gives "7". An '=' in the middle stays and int.Parse throws.
                    number = number.Trim('=');
                    number = number.Trim();
                    int test = int.Parse(number);
                    return test;
                }
            throw new ApplicationException(Localizable.StrTokenNotFound);
        }
        /// <summary>
        /// Checks compatibility issues of an IO profiled variable (and optionally its compatible controller) against its currently set binding.
        /// Sets compatibility issue property on success.
        /// </summary>
        /// <param name="var">Variable whose binding will be checked.</param>
        /// <param name="controller">(optional) Compatible controller. Used to allow additional checks that are controller dependent.</param>
        /// <returns>An enumerator containing information about the issues or null if check did not run or succeed.</returns>
        public static IEnumerable<CompatibilityIssue> CheckBinding(ProjectItemVar var, IController controller)
        {
            // var must not be null here, because its Binding is read before anything else.
            return CheckBinding(var, var.Binding, controller);
        }
        /// <summary>
        /// Checks compatibility issues for a binding used with an IO profiled variable.
        /// Sets compatibility issue property if argument <paramref name="b"/> equals the variable's current binding.
        /// </summary>
        /// <param name="var">Variable whose binding will be checked.</param>
        /// <param name="b">Binding to be checked. Used to allow checks that are independent of current variable binding. This can be any binding.</param>
        /// <param name="controller">(optional) Compatible controller. Used to allow additional checks that are controller dependent.</param>
        /// <returns>An enumerator containing information about the issues or null if check did not run or succeed.</returns>
        public static IEnumerable<CompatibilityIssue> CheckBinding(ProjectItemVar var, VariableBinding b, IController controller)
        {
            IEnumerable<CompatibilityIssue> retVal = null;
            VariableBindingCheck check = new VariableBindingCheck(var, controller);
            if (b != null)
            {
                // The check runs even when b is not the variable's current binding, and the result
                // is always stored on b itself.
                retVal = check.Check(b);
                b.SetIssues(retVal);
            }
            return retVal;
        }
        #region IComparable Members

        public virtual int CompareTo(object obj)
        {
            // A null object sorts before every binding.
            if (obj == null) return 1;
            VariableBinding other = obj as VariableBinding;
            // Only Index is compared, so bindings of different types with the same index compare
            // as equal.
            return Index.CompareTo(other.Index);
        }

        #endregion

        /// <summary>
        /// Investigates binding information and provides user-readable description of problems.
        /// Design of this class allows to use single visitor object for multiple checks.
        /// </summary>
        private class VariableBindingCheck : IVariableBindingVisitor
        {
            /// <summary>
            /// Used to pass descriptions about the issues for a single variable and its binding.
            /// </summary>
            private List<CompatibilityIssue> _issues = new List<CompatibilityIssue>();
            private ProjectItemVar _var;
            private IController _controller;

            public VariableBindingCheck(ProjectItemVar var, IController controller)
            {
                _var = var;
                _controller = controller;
            }

            /// <summary>
            /// The one issue list is cleared and reused for every call, so the sequence returned by
            /// one call is emptied by the next call on the same checker.
            /// </summary>
            public IEnumerable<CompatibilityIssue> Check(VariableBinding binding)
            {
                _issues.Clear();
                if (binding != null)
                    binding.Accept(this);
                // Returns null instead of an empty sequence, which matches the null-or-non-empty
                // rule of SetIssues.
                if (_issues.Count > 0)
                    return _issues;
                return null;
            }
            /// <summary>
            /// Checks compatibility issue that appear for binding structure members.
            /// </summary>
            private void CheckForStaticBinding()
            {
                if (_var != null)
                {
                    // Members of structures, UDFB groups and sub-program groups are reported
                    // because they cannot carry a fixed binding.
                    if (_var.Group.IsStructure || _var.Group.IsUDFBGroup || _var.Group.IsSubProgGroup
                        )
                    {
                        _issues.Add(new CI_StaticBinding(_var));
                    }
                }
            }

            private void CheckForIncompleteBinding(VariableBinding binding)
            {
                if (_var != null && binding != null && !binding.IsComplete)
                {
                    // The range comes from the variable's own controller, not from the controller
                    // passed in for the check.
                    Tuple<int, int> range = BindingIndexRangeHelper.GetIndexRange(binding, _var.Controller);
                    // may have an empty range if there is no controller associated with the variable. In that case there is no useful check anyway
                    if (binding.Index < range.Item1 || binding.Index > range.Item2)
                    {
                        _issues.Add(new CI_BindingIndexNotSet(_var, binding, range.Item1, range.Item2));
                    }
                }
            }

            private void CheckForComplexType()
            {
                if (_var != null && !_var.CanHaveBinding)
                {
                    _issues.Add(new CI_NotSupportedTypeForBinding(_var));
                }
            }

            private void GeneralCheck(VariableBinding binding)
            {
                CheckForStaticBinding();
                CheckForComplexType();
                CheckForIncompleteBinding(binding);
            }
            #region IVariableBindingVisitor
            public void VisitNone(VariableBindingNone vb)
            {
            }

            public void VisitIO(VariableBindingIO io)
            {
                GeneralCheck(io);
                // Controller-specific checks run only when an index is set. An unknown mode is
                // still reported without a controller.
                if (io.IsComplete)
                {
                    if (_controller != null)
                    {
                        if (!VariableBindingFactory.FactoryDigitalOutputReadout.IsSupportedBy(_controller) && io.Mode.Mode == VariableBindingIO.IOModeID.DigitalOutputReadout)
                        {
                            _issues.Add(new CI_NotSupportedIOMode(_var, io.Mode.ModeName));
                        }
                        CompatibilityIssue range = io.Mode.ValidateIndex(_var, io, _controller);
                        if (range != null)
                        {
                            _issues.Add(range);
                        }
                    }
                    // IO Mode specified is unknown
                    if (io.Mode.Mode == VariableBindingIO.IOModeID.Unknown)
                    {
                        _issues.Add(new CI_NotSupportedIOMode(_var, io.ModeValue));
                    }
                }
            }

            public void VisitTable(VariableBindingTable t)
            {
                GeneralCheck(t);
                if (t.IsComplete && _controller != null)
                {
                    // This uses the controller passed in, unlike the incomplete check, which uses
                    // the variable's controller.
                    Tuple<int, int> range = BindingIndexRangeHelper.GetIndexRange(t, _controller);
                    // may have an empty range if there is no controller associated with the variable. In that case there is no useful check anyway
                    if (t.Index < range.Item1 || t.Index > range.Item2)
                    {
                        _issues.Add(new CI_BindingIndexOutOfRange(_var, t));
                    }
                }
            }

            public void VisitVR(VariableBindingVR vr)
            {
                GeneralCheck(vr);
                if (vr.IsComplete && _controller != null)
                {
                    Tuple<int, int> range = BindingIndexRangeHelper.GetIndexRange(vr, _controller);
                    // may have an empty range if there is no controller associated with the variable. In that case there is no useful check anyway
                    if (vr.Index < range.Item1 || vr.Index > range.Item2)
                    {
                        _issues.Add(new CI_BindingIndexOutOfRange(_var, vr));
                    }
                }
            }

            public void VisitVRBit(VariableBindingVRBit vr)
            {
                // do same test as for VR
                (this as IVariableBindingVisitor).VisitVR(vr);

                // check also the bit index
                Tuple<int, int> bitRange = BindingIndexRangeHelper.GetSubIndexRange(vr, _controller);
                // may have an empty range if there is no controller associated with the variable. In that case there is no useful check anyway
                if (vr.BitIndex < bitRange.Item1 || vr.BitIndex > bitRange.Item2)
                {
                    _issues.Add(new CI_BindingIndexOutOfRange(_var, vr, bitRange, Localizable.CI_BindingBitIndexOutOfRange_Description));
                }
            }

            public void VisitGlobal(VariableBindingGlobal global)
            {
                GeneralCheck(global);
                // FactoryImpl.IsSupportedBy accepts a null controller, so without a controller no
                // issue is raised.
                if (!VariableBindingFactory.FactoryGlobal.IsSupportedBy(_controller))
                {
                    _issues.Add(new CI_BindingTypeNotSupported(_var, global.Factory.ProfileName, false, Localizable.StrGlobalBindingNotSupportedByController));
                }
            }

            public void VisitUnknown(VariableBindingUnknown u)
            {
                GeneralCheck(u);
                // A binding of unknown type is always reported, besides the general checks.
                _issues.Add(new CI_UnknownBindingType(_var, u.EmbeddedProfileName));
            }
            #endregion
        }
    }
}
