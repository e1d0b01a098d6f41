/*
 * Adapts TVVariableBase to VR values: it passes the controller, process, index provider, owner
 * list and the VR({0}) name pattern to the base, and supplies the address limit and the read call
 * the base overrides expect.
 */
namespace Jalvador.SharedLibrary.TextEditing
{
    using System;
    using System.Collections.Generic;

    using Jalvador.SharedLibrary.Properties;
    using Jalvador.SharedLibrary.ControllerServices;

    using Jalvador.CommunicationsLibrary;

    /// <summary>
    /// VRVariable
    /// </summary>
    public class VRVariable : TVVariableBase
    {
        #region Constructor
        /// <summary>
        /// VRVariable
        /// </summary>
        /// <param name="process"></param>
        public VRVariable(
            IController controller,
            IRunningProcess process,
            ArrayIndexProvider arrayIndexProvider,
            IList<TVVariableBase> owner)
            : base(
                  controller,
                  process,
                  arrayIndexProvider,
                  owner,
                  "VR({0})")
        {
        }
        #endregion //Constructor

        #region Overrides
        /// <summary>
        /// MaxAddress
        /// </summary>
        protected override uint MaxAddress
        {
            get
            {
                // The limit is the controller's MaxVRs setting, cast to uint.
                return (uint)Controller.StaticData.Memory.MaxVRs;
            }
        }

        /// <summary>
        /// ExecuteGet
        /// </summary>
        /// <param name="commandQueue"></param>
        /// <param name="address"></param>
        /// <param name="value"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        protected override bool ExecuteGet(CommandQueue commandQueue, int address, out double value, ICommunicationsContext context)
        {
            // Passes the read straight to the communications library's VR.ExecuteGet, returning
            // its success flag and the value in the out double.
            return Jalvador.CommunicationsLibrary.VR.ExecuteGet(commandQueue, address, out value, context);
        }
        #endregion //Overrides
    }
}
