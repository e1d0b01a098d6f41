/*
 * Checks one variable's binding as a visitor and collects the problems it finds as pairs of a
 * message and a flag. Check clears the shared issue list and calls Accept on the binding, which
 * dispatches to the matching Visit method. Every Visit method except VisitNone first runs
 * GeneralCheck: complex type, unset index, hardcoded index inside the auto range, and duplicate
 * address. Most then add type-specific checks against the controller's index ranges or supported
 * binding types. The bit visitors reuse the VR and Table visitors and then check the bit index.
 */
using Jalvador.SharedLibrary.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.SharedLibrary.Global.Binding;

namespace Jalvador.SharedLibrary.Global
{
    /// <summary>
    /// Variable binding check. Calculates if there is something wrong with binding.
    /// </summary>
    public class VariableBindingCheck : IVariableBindingVisitor
    {
        /// <summary>
        /// Holds the issues of the current Check call only. Check returns this same list instance,
        /// so a later Check on the same object clears what an earlier caller got back.
        /// </summary>
        List<Tuple<string, bool>> _issues = new List<Tuple<string, bool>>();
        IBindingTarget _var;
        IController _controller;
        IProject _project;

        /// <summary>
        /// Passed unchanged to the binding manager's duplicate-address check.
        /// </summary>
        IEnumerable<BindingIndexes> _excludeCollection;

        /// <summary>
        /// Maps every factory of class VR to BindingType.VR and every factory of class Table to
        /// BindingType.Table, whatever their exact type. The switches here can then treat auto and
        /// bit variants as plain VR or Table. For example, a Table-class factory of type Table_Auto
        /// maps to Table, and any other class keeps its own binding type.
        /// </summary>
        public static BindingType VariableFactoryToBindingType(VariableBindingFactory factory)
        {
            if(factory.VariableBindingClass == BindingClass.VR)
            {
                return BindingType.VR;
            }
            else if (factory.VariableBindingClass == BindingClass.Table)
            {
                return BindingType.Table;
            }
            else
            {
                return factory.VariableBindingType;
            }
        }

        /// <summary>
        /// Gives the mask of the one bit a bit binding addresses, so that bit bindings on the same
        /// word can be told apart.
        /// </summary>
        public static ulong VariableBitMask(VariableBinding binding)
        {
            if (binding.VariableBindingType == BindingType.VR_BIT)
            {
                if (binding is VariableBindingVRBit vrbit)
                {
                    // The shift is done in 64-bit ulong, so bit indexes up to 63 give the
                    // matching 64-bit mask. Bit 3 gives 8.
                    return 1UL << vrbit.BitIndex;
                }
            }
            else if (binding.VariableBindingType == BindingType.TABLE_BIT)
            {
                if (binding is VariableBindingTableBit tbit)
                {
                    return 1UL << tbit.BitIndex;
                }
            }

            // Non-bit bindings, or a bit type whose instance is not the matching bit class, get
            // all 64 bits set, meaning the whole word.
            return UInt64.MaxValue;
        }

        public VariableBindingCheck(IBindingTarget var, IController controller, IProject project, IEnumerable<BindingIndexes> excludeCollection)
        {
            _var = var;
            _controller = controller;
            _project = project;
            _excludeCollection = excludeCollection;
        }
        /// <summary>
        /// Checks the binding and returns set of issues.
        /// </summary>
        /// <param name="binding">The binding to check.</param>
        /// <returns>Enumeration of issues.</returns>
        public IEnumerable<Tuple<string, bool>> Check(VariableBinding binding)
        {
            // Clearing first keeps issues from an earlier binding out of this result.
            _issues.Clear();

            // A null binding visits nothing, so Check returns null.
            binding?.Accept(this);

            if (_issues.Count > 0)
            {
                return _issues;
            }
            // Callers get null rather than an empty list when the binding passed every check.
            return null;
        }
        /// <summary>
        /// Check for duplicate addresses.
        /// </summary>
        /// <param name="binding">The binding to check.</param>
        void CheckForDuplicateAddresses(VariableBinding binding)
        {
            if ((null != _var) && (null != binding))
            {
                // Incomplete bindings are left to CheckForIncompleteBinding, since they have no
                // address to compare.
                if (!binding.IsComplete)
                    return;

                switch (VariableFactoryToBindingType(binding.Factory))
                {
                    // not checkable binding types
                    case BindingType.None:
                    case BindingType.Unknown:
                        return;
                }

                // Only hardcoded bindings are compared. The manager gets the variable size and the
                // exclusion set, and a missing manager means no check at all.
                if (!binding.IsAuto)
                {
                    IBindingManager manager = _project.GetBindingManager(binding.VariableBindingType);
                    if (manager != null && manager.CheckForDuplicateAddresses(binding, _var.Size, _excludeCollection))
                        _issues.Add(new Tuple<string, bool>(string.Format(Localizable.StrAddress_0_IsAlreadyUsed, binding.ToGlobalData()), true));
                }
           }
        }
        /// <summary>
        /// Checks that binding index is in range and adds issue if it is not.
        /// </summary>
        /// <param name="binding">Binding to check.</param>
        void CheckForIncompleteBinding(VariableBinding binding)
        {
            if ((null != _var) && (null != binding))
            {
                // Only a non-auto binding whose Index is still -1 gets here. That -1 is then
                // tested against the controller range, so with a range of 0 to 1023 the issue is
                // added and shows the range. A range starting at -1 or lower would let it pass
                // silently.
                if (!binding.IsComplete)
                {
                    Tuple<int, int> range = BindingIndexRangeHelper.GetIndexRange(binding, _var.Controller);
                    if (binding.Index < range.Item1 || binding.Index > range.Item2)
                    {
                        _issues.Add(new Tuple<string, bool>(string.Format(Localizable.StrBindingIndexNotSet_TheRangeIs_0_1_, range.Item1, range.Item2), true));
                    }
                }
            }
        }
        /// <summary>
        /// Checks that complex type values can not have harcoded bindings.
        /// </summary>
        void CheckForComplexType()
        {
            // Depends only on the variable, not the binding, so the issue is added for any binding
            // type the visitor reaches.
            if (_var != null && !_var.CanHaveBinding)
            {
                _issues.Add(new Tuple<string, bool>(Localizable.StrNotSupportedTypeForBinding, true));
            }
        }
        /// <summary>
        /// The general binding check.
        /// </summary>
        /// <param name="binding">The binding to check.</param>
        void GeneralCheck(VariableBinding binding)
        {
            // The order of these calls sets the order of the issues in the result.
            CheckForComplexType();
            CheckForIncompleteBinding(binding);
            CheckForIndexInAutoRange(binding);
            CheckForDuplicateAddresses(binding);
        }
		/// <summary>
		/// Checks that a hardcoded binding index is not inside the automatic bindings range and adds issue if it is.
		/// </summary>
		/// <param name="binding">Binding to check.</param>
		void CheckForIndexInAutoRange(VariableBinding binding)
        {
            // Auto bindings and unset indexes are skipped, because only a fixed index can collide
            // with the auto range.
            if ((null != binding) && binding.IsComplete && !binding.IsAuto)
            {
                BindingType bindingType = VariableFactoryToBindingType(binding.Factory);
                switch (bindingType)
                {
                    case BindingType.VR:
                    case BindingType.Table:
                        IBindingManager manager = _project.GetBindingManager(binding.VariableBindingType);
                        // The auto binding mode of the variable's manager and the variable size
                        // decide the overlap. The message shows the auto range as StartIndex
                        // through StartIndex + Count - 1, so StartIndex 100 and Count 50 give 100
                        // to 149.
                        if (manager != null && _var.Manager != null && manager.IsInRange(binding, _var.Size, _var.Manager.AutoBindingMode))
                        {
                            _issues.Add(new Tuple<string, bool>(string.Format(Localizable.StrBindingIndex_1_OfVariable_0_IsInAutoBindingsRange_2_3_, _var.VariablePath, binding.ToString(), manager.StartIndex, manager.StartIndex + manager.Count - 1),true));
                        }
                        break;
                    default:
                        break;
                }
                
            }
        }

        /// <summary>
        /// A binding of type None raises no issues, not even the complex-type check.
        /// </summary>
        void IVariableBindingVisitor.VisitNone(VariableBindingNone vb) { }

        void IVariableBindingVisitor.VisitIO(VariableBindingIO io)
        {
            GeneralCheck(io);
            if (io.IsComplete)
            {
                if (_controller != null)
                {
                    // The controller's supported-binding flags select which IO point binding types
                    // are allowed.
                    var testFlags = GlobalBindingsSupportedBy.GetGlobalBindingIsSupportedBy(_controller, null);

                    // The IO binding type must be among those the controller supports; a miss adds
                    // an issue with the flag false.
                    if (VariableBindingFactory.GetIOPointBindingTypes(testFlags).FirstOrDefault(m => m.VariableBindingType == io.VariableBindingType) == null)
                    {
                        _issues.Add(new Tuple<string, bool>(string.Format(Localizable.StrDoesNotSupportIOMode_io_Mode_ModeName_, io.Mode.ModeName), false));
                    }
                    // The IO mode validates the index itself and returns null when it is
                    // acceptable.
                    string issue = io.Mode.ValidateIndex(_var, io, _controller);
                    if (issue != null)
                    {
                        _issues.Add(new Tuple<string, bool>(issue, true));
                    }
                }

                // An unknown IO mode is reported even when no controller is set.
                if (io.Mode.Mode == VariableBindingIO.IOModeID.Unknown)
                {
                    _issues.Add(new Tuple<string, bool>(string.Format(Localizable.StrDoesNotSupportIOMode_io_ModeValue_, io.ModeValue), false));
                }
            }
        }
        void IVariableBindingVisitor.VisitTable(VariableBindingTable t)
        {
            GeneralCheck(t);
            if (t.IsComplete)
            {
                if (null != _controller)
                {
                    if (!t.IsAuto)
                    {
                        // Only hardcoded indexes are range-checked here; auto indexes are left to
                        // the binding manager.
                        Tuple<int, int> range = BindingIndexRangeHelper.GetIndexRange(t, _controller);
                        if (t.Index < range.Item1 || t.Index > range.Item2)
                        {
                            _issues.Add(new Tuple<string, bool>(string.Format(Localizable.StrBindingIndexOutOfRange_t_, t), true));
                        }
                    }
                }
            }
        }
        void IVariableBindingVisitor.VisitVR(VariableBindingVR vr)
        {
            GeneralCheck(vr);
            if (vr.IsComplete)
            {
                if (null != _controller)
                {
                    if (!vr.IsAuto)
                    {
                        // Same range test as for tables, using the controller's VR range.
                        Tuple<int, int> range = BindingIndexRangeHelper.GetIndexRange(vr, _controller);
                        if (vr.Index < range.Item1 || vr.Index > range.Item2)
                        {
                            _issues.Add(new Tuple<string, bool>(string.Format(Localizable.StrBindingIndexOutOfRange_vr_, vr), true));
                        }
                    }
                }
            }
        }
        void IVariableBindingVisitor.VisitTableSM(SMBindingTable t)
        {
            GeneralCheck(t);
            if (t.IsComplete)
            {
                if (_controller != null)
                {
                    if (!t.IsAuto)
                    {
                        // The shared-memory table check has the same steps as VisitTable.
                        Tuple<int, int> range = BindingIndexRangeHelper.GetIndexRange(t, _controller);
                        if (t.Index < range.Item1 || t.Index > range.Item2)
                        {
                            _issues.Add(new Tuple<string, bool>(string.Format(Localizable.StrBindingIndexOutOfRange_t_, t), true));
                        }
                    }
                }
            }
        }
        void IVariableBindingVisitor.VisitVRSM(SMBindingVR vr)
        {
            GeneralCheck(vr);
            if (vr.IsComplete)
            {
                if (null != _controller)
                {
                    if (!vr.IsAuto)
                    {
                        // The shared-memory VR check has the same steps as VisitVR.
                        Tuple<int, int> range = BindingIndexRangeHelper.GetIndexRange(vr, _controller);
                        if (vr.Index < range.Item1 || vr.Index > range.Item2)
                        {
                            _issues.Add(new Tuple<string, bool>(string.Format(Localizable.StrBindingIndexOutOfRange_vr_, vr), true));
                        }
                    }
                }
            }
        }
        void IVariableBindingVisitor.VisitVRBit(VariableBindingVRBit vr)
        {
            (this as IVariableBindingVisitor).VisitVR(vr);
            // Runs after the VR checks, so word-level issues come before the bit issue. The
            // controller is passed even when null, and the issue is added when BitIndex falls
            // outside the sub-index range.
            Tuple<int,int> range = BindingIndexRangeHelper.GetSubIndexRange(vr, _controller);
            if (vr.BitIndex < range.Item1 || vr.BitIndex > range.Item2)
            {
                _issues.Add(new Tuple<string, bool>(string.Format(Localizable.StrBindingBitIndexOutOfRange_vr_TheRangeIs_range_, vr, range), true));
            }
        }
        void IVariableBindingVisitor.VisitTableBit(VariableBindingTableBit vr)
        {
            (this as IVariableBindingVisitor).VisitTable(vr);
            // Same bit-index test as VisitVRBit, applied after the table checks.
            Tuple<int, int> range = BindingIndexRangeHelper.GetSubIndexRange(vr, _controller);
            if (vr.BitIndex < range.Item1 || vr.BitIndex > range.Item2)
            {
                _issues.Add(new Tuple<string, bool>(string.Format(Localizable.StrBindingBitIndexOutOfRange_vr_TheRangeIs_range_, vr, range), true));
            }
        }
        void IVariableBindingVisitor.VisitGlobal(VariableBindingGlobal global)
        {
            GeneralCheck(global);
            // Looks up the Global factory allowed by this controller's flags. A missing or
            // unsupported factory adds an issue with the flag false, so the binding is reported
            // but kept.
            VariableBindingFactory checkedFactory = VariableBindingFactory.GetFactoryFor(BindingType.Global, GlobalBindingsSupportedBy.GetGlobalBindingIsSupportedBy(_controller, null));
            if (checkedFactory == null || !checkedFactory.IsSupportedBy(GlobalBindingsSupportedBy.GetGlobalBindingIsSupportedBy(_controller, null)))
            {
                // controller does not support this binding but project still have it
                // alert user that this variable have unsupported binding
                _issues.Add(new Tuple<string, bool>(string.Format(Localizable.StrBindingTypeIsNotSupported_global_Factory_ProfileName_, global.Factory.ProfileName), false));
            }
        }
        void IVariableBindingVisitor.VisitGlobalSM(SMBindingGlobal global)
        {
            GeneralCheck(global);
            // Shared-memory global bindings are checked against the same Global factory as plain
            // global bindings.
            VariableBindingFactory checkedFactory = VariableBindingFactory.GetFactoryFor(BindingType.Global, GlobalBindingsSupportedBy.GetGlobalBindingIsSupportedBy(_controller, null));
            if (checkedFactory == null || !checkedFactory.IsSupportedBy(GlobalBindingsSupportedBy.GetGlobalBindingIsSupportedBy(_controller, null)))
            {
                _issues.Add(new Tuple<string, bool>(string.Format(Localizable.StrBindingTypeIsNotSupported_global_Factory_ProfileName_, global.Factory.ProfileName), false));
            }
        }
        void IVariableBindingVisitor.VisitUnknown(VariableBindingUnknown u)
        {
            // After the general checks, an unknown binding always adds an issue naming its
            // embedded profile.
            GeneralCheck(u);
            _issues.Add(new Tuple<string, bool>(string.Format(Localizable.StrUnkownBindingType_u_EmbeddedProfileName_, u.EmbeddedProfileName), false));
        }
    }
}
