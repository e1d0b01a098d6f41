/*
 * Validates one variable's binding through the visitor pattern: Check clears the shared issue
 * list, lets the binding call back the Visit method for its kind, and returns the collected
 * compatibility issues. Every visit except VisitNone first runs GeneralCheck, which looks at the
 * variable's group, its type, unset indexes, the auto-binding area and, if enabled, duplicate
 * addresses. Kind-specific visits then compare indexes with controller ranges, look up IO points,
 * or test whether global bindings are supported. Variable, group, controller and exclusion list
 * are fixed at construction, so one instance can check several bindings of the same variable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.Global.Binding;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Checks if a variable is valid for a binding within a group of variables.
    /// </summary>
    public class VariableBindingCheck : IVariableBindingVisitor
    {
        private IBindingTarget              _var;
        private IECObjectGroup              _group;
        private IController                 _controller;
        /// <summary>
        /// When false, GeneralCheck skips the duplicate address search entirely.
        /// </summary>
        private bool                        _checkDuplicateAddress;
        /// <summary>
        /// Shared by all calls: Check clears it and returns this same instance, so a result is
        /// emptied by the next Check and must be copied if kept.
        /// </summary>
        private List<CompatibilityIssue>    _issues = new List<CompatibilityIssue>();

        /// <summary>
        /// Handed unchanged to the binding manager's duplicate address search.
        /// </summary>
        private IEnumerable<BindingIndexes>  _excludeCollection;
        

        public VariableBindingCheck(IBindingTarget var, IECObjectGroup group, IController controller, bool checkDuplicateAddress, IEnumerable<BindingIndexes> excludeCollection)
        {
            _var                    = var;
            _group                  = group;
            _controller             = controller;
            _checkDuplicateAddress  = checkDuplicateAddress;
            _excludeCollection      = excludeCollection;
        }

        /// <summary>
        /// Returns null both for a null binding and when no check added an issue; otherwise it
        /// returns the internal list.
        /// </summary>
        public IEnumerable<CompatibilityIssue> Check(VariableBinding binding)
        {
            _issues.Clear();

            binding?.Accept(this);

            return _issues?.Count > 0 ? _issues : null;
        }

        /// <summary>
        /// Adds a static binding issue, without a binding, whenever the variable's group is a
        /// structure, union or UDFB group, whatever kind the binding is.
        /// </summary>
        private void CheckForStaticBinding()
        {
            if (_var != null && _group != null)
            {
                if(_group.IsStructureOrUnion || _group.IsUDFBGroup)
                {
                    _issues.Add(new CI_StaticBinding(_var, null, _group));
                }
            }
        }

        /// <summary>
        /// Only incomplete bindings are checked here: an index outside the inclusive range from
        /// BindingIndexRangeHelper counts as not set. E.g. range 0..99 with Index -1 gives
        /// CI_BindingIndexNotSet carrying 0 and 99.
        /// </summary>
        private void CheckForIncompleteBinding(VariableBinding binding)
        {
            if (_var != null && binding != null && !binding.IsComplete)
            {
                // The range comes from the variable's own controller, not from the one given to
                // the constructor.
                var (low, high) = BindingIndexRangeHelper.GetIndexRange(binding, _var.Controller);

                if (binding.Index < low || binding.Index > high)
                {
                    _issues.Add(new CI_BindingIndexNotSet(_var, binding, low, high));
                }
            }
        }

        /// <summary>
        /// A variable in a global, task or retain group whose type cannot take a binding gets a
        /// not-supported-type issue.
        /// </summary>
        private void CheckForComplexType()
        {
            if (_var != null && _group != null)
            {
                if(_group.IsGlobalTaskOrRetain && !_var.CanHaveBinding)
                {
                    _issues.Add(new CI_NotSupportedTypeForBinding(_var, null));
                }
            }
        }

        /// <summary>
        /// The call order fixes the order of issues in the result; the duplicate search runs last
        /// and only when enabled.
        /// </summary>
        private void GeneralCheck(VariableBinding binding)
        {
            CheckForStaticBinding();
            CheckForComplexType();
            CheckForIncompleteBinding(binding);
            CheckForIndexInAutoRange(binding);

            if (_checkDuplicateAddress)
                CheckForDuplicateAddresses(binding);
        }

        private void CheckForDuplicateAddresses(VariableBinding binding)
        {
            // Only complete, explicit bindings of non-global variables in a known group are
            // searched; binding kinds NONE and UNKNOWN return early.
            if (_var != null && binding != null && binding.IsComplete && !binding.IsAuto && !_var.IsGlobal && _group != null)
            {
                switch (Jalvador.SharedLibrary.Global.VariableBindingCheck.VariableFactoryToBindingType(binding.Factory))
                {
                    case BindingType.NONE:
                    case BindingType.UNKNOWN:
                        return;
                }

                if (!binding.IsAuto)
                {
                    // The manager for this binding type decides overlap from the binding, the
                    // variable's size and the exclusion list. A project with no such manager
                    // yields no issue, and a hit adds CI_BindingDuplication without another
                    // variable, so its text names only the address.
                    IBindingManager manager = _group.Container.Project.GetBindingManager(binding.VariableBindingType);

                    if (manager != null)
                    {
                        if (manager.CheckForDuplicateAddresses(binding, _var.Size, _excludeCollection))
                        {
                            _issues.Add(new CI_BindingDuplication(_var, binding, null));
                        }
                    }
                }
            }
        }

        private void CheckForIndexInAutoRange(VariableBinding binding)
        {
            // Only complete, explicit VR and TABLE bindings are tested against the manager's
            // auto-binding area.
            if (_var != null && _group != null && binding != null && binding.IsComplete && !binding.IsAuto)
            {
                switch (Jalvador.SharedLibrary.Global.VariableBindingCheck.VariableFactoryToBindingType(binding.Factory))
                {
                    case BindingType.VR:
                    case BindingType.TABLE:
                        {
                            IBindingManager manager = _group.Container.Project.GetBindingManager(binding.VariableBindingType);

                            if (manager   != null  &&
                                _var.Manager   != null  &&
                                manager.IsInRange(binding, _var.Size, _var.Manager.AutoBindingMode))
                            {
                                // The reported range is inclusive, e.g. StartIndex 1000 and Count
                                // 200 give 1000..1199.
                                var range = new Tuple<int, int>(manager.StartIndex, manager.StartIndex + manager.Count - 1);

                                _issues.Add(new CI_BindingIndexOutOfRange(_var, binding, range, Jalvador.SharedLibrary.Properties.Localizable.StrBindingIndex_1_OfVariable_0_IsInAutoBindingsRange_2_3_));
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// No checks at all, so a NONE binding makes Check return null.
        /// </summary>
        void IVariableBindingVisitor.VisitNone(VariableBindingNone vb)
        {
        }

        /// <summary>
        /// After the general checks, a complete IO binding with a controller present must have a
        /// supported IO binding type and an index naming a suitable IO point.
        /// </summary>
        void IVariableBindingVisitor.VisitIO(VariableBindingIO io)
        {
            GeneralCheck(io);

            if (io.IsComplete)
            {
                if (_controller != null)
                {
                    // The IO binding type must match one of the factories allowed by what the
                    // controller supports for this variable; otherwise the IO mode is reported
                    // unsupported. The index is validated in either case.
                    var bindingFactory = VariableBindingFactory.GetIOPointBindingTypes(IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(_controller, _var)).FirstOrDefault(m => m.VariableBindingType == io.VariableBindingType);

                    if (bindingFactory == null)
                    {
                        _issues.Add(new CI_NotSupportedIOMode(_var, io));
                    }

                    CompatibilityIssue result = ValidateIndex(io.Mode, _var, io, _controller);

                    if (result != null)
                    {
                        _issues.Add(result);
                    }
                }

                // This test sits outside the controller test, so an unknown IO mode is reported
                // even with no controller, possibly alongside an issue from the support check.
                if(io.Mode.Mode == VariableBindingIO.IOModeID.IOUNKNOWN)
                {
                    _issues.Add(new CI_NotSupportedIOMode(_var, io));
                }
            }
        }

        /// <summary>
        /// Returns one issue or null. For DI, DO and MI it searches the digital lines, and for AI
        /// and AO the analogue lines, for a point with the binding's index on a bank whose
        /// direction fits the mode; finding such a point means no issue. Any other mode, or a null
        /// controller, returns null.
        /// </summary>
        private CompatibilityIssue ValidateIndex(VariableBindingIO.IOMode mode, IBindingTarget var, VariableBindingIO io, IController controller)
        {
            int index = io.Index;

            if (controller != null)
            {
                if (mode.Mode == VariableBindingIO.IOModeID.DIName ||
                    mode.Mode == VariableBindingIO.IOModeID.DOName ||
                    mode.Mode == VariableBindingIO.IOModeID.MIName)
                {
                    var ioPoints = controller.DigitalIOLines;

                    IIOLine target = null;

                    if (ioPoints != null)
                    {
                        // DI and AI accept any bank not marked OUT; DO, MI and AO accept any bank
                        // not marked IN. A point with the right index but the wrong direction does
                        // not stop the loop, so a later point with that index can still match.
                        foreach (var point in ioPoints)
                        {
                            if (point.Index == index)
                            {
                                bool isValidIO = false;

                                switch (mode.Mode)
                                {
                                    case VariableBindingIO.IOModeID.DIName:
                                        isValidIO = (point.Bank.direction != CommunicationsLibrary.IOSPACE.Direction.OUT);
                                        break;
                                    case VariableBindingIO.IOModeID.DOName:
                                        isValidIO = (point.Bank.direction != CommunicationsLibrary.IOSPACE.Direction.IN);
                                        break;
                                    case VariableBindingIO.IOModeID.MIName:
                                        isValidIO = (point.Bank.direction != CommunicationsLibrary.IOSPACE.Direction.IN);
                                        break;
                                }

                                if (isValidIO)
                                {
                                    target = point;
                                    break;
                                }
                            }
                        }
                    }

                    // With no fitting point, the index is tested against the inclusive controller
                    // range: e.g. with range 0..31, index 40 gives CI_BindingIndexOutOfRange,
                    // while index 5 gives CI_IOPointNotFound.
                    if (target == null)
                    {
                        var range = BindingIndexRangeHelper.GetIndexRange(io, controller);

                        if (index < range.Item1 || index > range.Item2)
                        {
                            return new CI_BindingIndexOutOfRange(var, io);
                        }
                        else
                        {
                            return new CI_IOPointNotFound(var, io);
                        }
                    }
                    else
                    {
                        // ok
                        return null;
                    }

                }
                else if (mode.Mode == VariableBindingIO.IOModeID.AIName ||
                         mode.Mode == VariableBindingIO.IOModeID.AOName)
                {
                    // Same lookup and fallback as the digital branch, over the analogue lines.
                    var ioPoints = controller.AnalogueIOLines;

                    IIOLine target = null;

                    if (ioPoints != null)
                    {
                        foreach (var point in ioPoints)
                        {
                            if (point.Index == index)
                            {
                                bool isValidIO = false;

                                switch (mode.Mode)
                                {
                                    case VariableBindingIO.IOModeID.AIName:
                                        isValidIO = (point.Bank.direction != CommunicationsLibrary.IOSPACE.Direction.OUT);
                                        break;
                                    case VariableBindingIO.IOModeID.AOName:
                                        isValidIO = (point.Bank.direction != CommunicationsLibrary.IOSPACE.Direction.IN);
                                        break;
                                }
                                if (isValidIO)
                                {
                                    target = point;
                                    break;
                                }
                            }
                        }
                    }

                    if (target == null)
                    {
                        var range = BindingIndexRangeHelper.GetIndexRange(io, controller);

                        if (index < range.Item1 || index > range.Item2)
                        {
                            return new CI_BindingIndexOutOfRange(var, io);
                        }
                        else
                        {
                            return new CI_IOPointNotFound(var, io);
                        }
                    }
                    else
                    {
                        // ok
                        return null;
                    }
                }
            }

            return null;
        }

        void IVariableBindingVisitor.VisitTable(VariableBindingTable t)
        {
            GeneralCheck(t);

            // Complete table bindings must also lie in the controller's inclusive index range;
            // with no controller only the general checks apply.
            if (t.IsComplete && _controller != null)
            {
                var range = BindingIndexRangeHelper.GetIndexRange(t, _controller);

                if (t.Index < range.Item1 || t.Index > range.Item2)
                {
                    _issues.Add(new CI_BindingIndexOutOfRange(_var, t));
                }
            }
        }

        void IVariableBindingVisitor.VisitVR(VariableBindingVR vr)
        {
            GeneralCheck(vr);

            // Same range rule as for table bindings.
            if (vr.IsComplete && _controller != null)
            {
                var range = BindingIndexRangeHelper.GetIndexRange(vr, _controller);

                if (vr.Index < range.Item1 || vr.Index > range.Item2)
                {
                    _issues.Add(new CI_BindingIndexOutOfRange(_var, vr));
                }
            }
        }
        void IVariableBindingVisitor.VisitTableSM(SMBindingTable t)
        {
            GeneralCheck(t);
        
            // SM table bindings follow the same range rule.
            if (t.IsComplete && _controller != null)
            {
                var range = BindingIndexRangeHelper.GetIndexRange(t, _controller);
        
                if (t.Index < range.Item1 || t.Index > range.Item2)
                {
                    _issues.Add(new CI_BindingIndexOutOfRange(_var, t));
                }
            }
        }
        
        void IVariableBindingVisitor.VisitVRSM(SMBindingVR vr)
        {
            GeneralCheck(vr);
        
            // SM VR bindings follow the same range rule.
            if (vr.IsComplete && _controller != null)
            {
                var range = BindingIndexRangeHelper.GetIndexRange(vr, _controller);
        
                if (vr.Index < range.Item1 || vr.Index > range.Item2)
                {
                    _issues.Add(new CI_BindingIndexOutOfRange(_var, vr));
                }
            }
        }

        /// <summary>
        /// Runs every VR check, then tests BitIndex against the sub-index range for the binding, so
        /// one binding can produce both an index issue and a bit issue; the bit issue carries that
        /// range and bit-specific text.
        /// </summary>
        void IVariableBindingVisitor.VisitVRBit(VariableBindingVRBit vr)
        {
            ((IVariableBindingVisitor)this).VisitVR(vr);

            var range = BindingIndexRangeHelper.GetSubIndexRange(vr, _controller);
            if (vr.BitIndex < range.Item1 || vr.BitIndex > range.Item2)
            {
                _issues.Add(new CI_BindingIndexOutOfRange(_var, vr, range, Localizable.CI_BindingBitIndexOutOfRange_Description));
            }
        }

        void IVariableBindingVisitor.VisitTableBit(VariableBindingTableBit vr)
        {
            ((IVariableBindingVisitor)this).VisitTable(vr);

            // Bit counterpart for table bindings, checked after every table check.
            var range = BindingIndexRangeHelper.GetSubIndexRange(vr, _controller);
            if (vr.BitIndex < range.Item1 || vr.BitIndex > range.Item2)
            {
                _issues.Add(new CI_BindingIndexOutOfRange(_var, vr, range, Localizable.CI_BindingBitIndexOutOfRange_Description));
            }
        }

        void IVariableBindingVisitor.VisitGlobal(VariableBindingGlobal global)
        {
            GeneralCheck(global);

            // The global binding is unsupported when no GLOBAL factory exists for what the
            // controller supports for this variable, or when that factory rejects it.
            var factory = VariableBindingFactory.GetFactoryFor(BindingType.GLOBAL, IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(_controller, _var));
            if (factory == null || !factory.IsSupportedBy(IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(_controller, _var)))
            {
                _issues.Add(new CI_BindingTypeNotSupported(_var, global, false, Localizable.StrGlobalBindingNotSupportedByController));
            }
        }

        void IVariableBindingVisitor.VisitGlobalSM(SMBindingGlobal global)
        {
            GeneralCheck(global);

            // SM global bindings use the same GLOBAL factory test.
            var factory = VariableBindingFactory.GetFactoryFor(BindingType.GLOBAL, IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(_controller, _var));
            if (factory == null || !factory.IsSupportedBy(IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(_controller, _var)))
            {
                _issues.Add(new CI_BindingTypeNotSupported(_var, global, false, Localizable.StrGlobalBindingNotSupportedByController));
            }
        }

        /// <summary>
        /// An unknown binding kind always yields CI_UnknownBindingType, after any issues from the
        /// general checks.
        /// </summary>
        void IVariableBindingVisitor.VisitUnknown(VariableBindingUnknown u)
        {
            GeneralCheck(u);
        
            _issues.Add(new CI_UnknownBindingType(_var, u));
        }

        
    }
}
