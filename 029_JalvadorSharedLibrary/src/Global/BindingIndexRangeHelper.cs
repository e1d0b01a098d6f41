/*
 * Finds the valid index range, or the sub-index (bit) range, for a variable binding on a given
 * controller. A static entry point builds a visitor that carries the controller and a flag for
 * which range is wanted, then lets the binding dispatch to the one Visit method for its concrete
 * type. That method overwrites the (0, 0) default range, so binding kinds that set nothing (none,
 * global, unknown) report (0, 0). Bounds are inclusive: an upper bound is always the controller's
 * maximum count minus one.
 */
using System;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary.Global
{
    public class BindingIndexRangeHelper : IVariableBindingVisitor
    {
        /// <summary>
        /// Primary index range, e.g. a VR binding on a controller with 1024 VRs gives (0, 1023), or
        /// (-1, 1023) when the binding is auto.
        /// </summary>
        public static Tuple<int, int> GetIndexRange(VariableBinding binding, IController controller)
        {
            BindingIndexRangeHelper visitor = new BindingIndexRangeHelper(controller, true);
            binding.Accept(visitor);
            return visitor.Range;
        }

        /// <summary>
        /// Sub-index range; only the bit bindings set one, (0, 63), so every other binding returns
        /// (0, 0).
        /// </summary>
        public static Tuple<int, int> GetSubIndexRange(VariableBinding binding, IController controller)
        {
            BindingIndexRangeHelper visitor = new BindingIndexRangeHelper(controller, false);
            binding.Accept(visitor);
            return visitor.Range;
        }

        private BindingIndexRangeHelper(IController controller, bool primaryRange)
        {
            _primaryRange = primaryRange;
            _controller = controller;
            // Default returned for binding kinds whose Visit method leaves Range unchanged.
            Range = new Tuple<int, int>(0, 0);
        }

        private Tuple<int, int> Range { get; set; }

        #region IVariableBinding Members

        void IVariableBindingVisitor.VisitNone(VariableBindingNone vb)
        {
            // Intentional noop
        }

        void IVariableBindingVisitor.VisitIO(VariableBindingIO io)
        {
            // IO bindings have no sub-index, so only the primary request changes the range.
            if (_primaryRange)
            {
                // Upper bound comes from the controller limit for the IO mode; e.g. MaxIN of 16 on
                // a DigitalInput gives (0, 15), and both digital output modes share MaxIO. A mode
                // not listed here gives (0, 0).
                Range = new Tuple<int, int>(
                    0,
                    io.Mode.Mode == VariableBindingIO.IOModeID.DigitalInput ? _controller.MaxIN - 1 :
                    io.Mode.Mode == VariableBindingIO.IOModeID.DigitalOutput || io.Mode.Mode == VariableBindingIO.IOModeID.DigitalOutputReadout ? _controller.MaxIO - 1 :
                    io.Mode.Mode == VariableBindingIO.IOModeID.AnalogInput ? _controller.MaxAIN - 1 :
                    io.Mode.Mode == VariableBindingIO.IOModeID.AnalogOutput ? _controller.MaxAOUT - 1 : 0);
            }
        }

        void IVariableBindingVisitor.VisitTable(VariableBindingTable t)
        {
            if (_primaryRange)
            {
                // Auto tables allow -1 as the lower bound, one below the usual first entry.
                Range = new Tuple<int, int>(t.IsAuto ? -1 : 0, (int)_controller.StaticData.Memory.MaxTableEntries - 1);
            }
        }

        void IVariableBindingVisitor.VisitVR(VariableBindingVR vr)
        {
            if (_primaryRange)
            {
                Range = new Tuple<int, int>(vr.IsAuto ? -1 : 0, _controller.StaticData.Memory.MaxVRs - 1);
            }
        }

        void IVariableBindingVisitor.VisitTableSM(SMBindingTable t)
        {
            if (_primaryRange)
            {
                Range = new Tuple<int, int>(t.IsAuto ? -1 : 0, (int)_controller.StaticData.Memory.MaxTableEntries - 1);
            }
        }

        void IVariableBindingVisitor.VisitVRSM(SMBindingVR vr)
        {
            if (_primaryRange)
            {
                Range = new Tuple<int, int>(vr.IsAuto ? -1 : 0, _controller.StaticData.Memory.MaxVRs - 1);
            }
        }

        void IVariableBindingVisitor.VisitVRBit(VariableBindingVRBit vr)
        {
            // Bit bindings have both ranges: the VR index, then a bit position of 0 to 63 within
            // that VR.
            if (_primaryRange)
            {
                Range = new Tuple<int, int>(0, _controller.StaticData.Memory.MaxVRs - 1);
            }
            else
            {
                Range = new Tuple<int, int>(0, 63);
            }
        }

        void IVariableBindingVisitor.VisitTableBit(VariableBindingTableBit vr)
        {
            if (_primaryRange)
            {
                Range = new Tuple<int, int>(0, (int)_controller.StaticData.Memory.MaxTableEntries - 1);
            }
            else
            {
                Range = new Tuple<int, int>(0, 63);
            }
        }

        void IVariableBindingVisitor.VisitGlobal(VariableBindingGlobal global)
        {
            //Intentional noop
        }

        void IVariableBindingVisitor.VisitGlobalSM(SMBindingGlobal global)
        {
            //Intentional noop
        }

        void IVariableBindingVisitor.VisitUnknown(VariableBindingUnknown u)
        {
            //Intentional noop
        }
        #endregion

        #region Private Attributes
        private bool _primaryRange;
        private IController _controller;
        #endregion
    }
}
