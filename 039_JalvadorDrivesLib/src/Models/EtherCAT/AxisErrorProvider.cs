/*
 * Builds an error description from an axis's status word. A caller-supplied function returns an
 * error mask for the current communications context, and that mask is ANDed with the axis status.
 * Any bits that survive are described, and the motor's error-handler details are appended when
 * they exist. Dispose clears both references, so later checks return an empty string.
 */
using System;

using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
    /// <summary>
    /// Used to detect axis errors when using AXIS(AS_ERROR) bits.
    /// </summary>
    internal class AxisErrorProvider : IDisposable
    {
        private IAxis _axis;
        private Func<ICommunicationsContext, int> _errorMaskProvider;

        public AxisErrorProvider(IAxis axis, Func<ICommunicationsContext, int> errorMaskProvider)
        {
            _axis = axis;
            _errorMaskProvider = errorMaskProvider;
        }

        public void Dispose()
        {
            _axis = null;
            _errorMaskProvider = null;
        }

        public string CheckExternalError(ICommunicationsContext oc)
        {
            if (_errorMaskProvider != null && _axis != null && _axis.AxisStatus != 0)
            {
                // The int mask is cast to ulong before the AND. For example, mask 0x0C with status
                // 0x05 leaves 0x04, so only that bit is described.
                ulong mask = (ulong)_errorMaskProvider(oc) & _axis.AxisStatus;

                if (mask != 0UL)
                {
                    string details = string.Empty;

                    if (_axis.Motor != null && _axis.Motor.ErrorHandler != null && !string.IsNullOrEmpty(_axis.Motor.ErrorHandler.Details))
                    {
                        details = string.Format(" : {0}", _axis.Motor.ErrorHandler.Details);
                    }

                    return AxisInfoHelper.GetAxisStatusDescription(mask) + details;
                }
            }

            return string.Empty;
        }
    }
}
