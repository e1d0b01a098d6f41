/*
 * Serves EtherCAT object reads and writes from an in-memory collection of drive values, matching
 * each request's CANopen index and subindex against each value's address info. Writes set the
 * matched value's display text and, for external parameter values, pass it on with ToTarget. Reads
 * first refresh external values with FromTarget and fall back to the parameter's default display
 * text when none is set. The data type argument plays no part in matching or conversion, and when
 * addresses repeat the first matching entry wins.
 */
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.CO;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
    public class DataLink_EtherCATExtenral : DataLink_EtherCAT
    {
        /// <summary>
        /// Searched linearly, from the start, on every access.
        /// </summary>
        readonly IEnumerable<DriveValue> _externalAddresses;

        /// <summary>
        /// Routing depends entirely on externalAddresses; the base is built with zero and null
        /// arguments.
        /// </summary>
        public DataLink_EtherCATExtenral(IEnumerable<DriveValue> externalAddresses)
            : base(0u, 0, null, null)
        {
            _externalAddresses = externalAddresses;
        }

        protected override void LowLevelWrite(uint address, uint subAddress, DataType dataType, string value, ICommunicationsContext context)
        {
            DriveValue external = _externalAddresses.FirstOrDefault(p => p.Info.canOpenAddressInfo.index == address && p.Info.canOpenAddressInfo.subIndex == subAddress);
            // An unmatched address is dropped silently, so a single write gives no sign of
            // failure.
            if (external == null)
                return;

            external.Value.DisplayValue = value;

            if (external.Value is ExternalParameterValue)
                (external.Value as ExternalParameterValue).ToTarget(context);
        }

        /// <summary>
        /// Each element is handled on its own; an unmatched address gives false at that position
        /// and the loop continues. The loop runs to address.Length, so the other arrays must be at
        /// least as long.
        /// </summary>
        protected override bool[] LowLevelMultipleWrite(uint[] address, uint[] subAddress, DataType[] dataType, string[] values, ICommunicationsContext context)
        {
            bool[] ret = new bool[address.Length];
            for (int i = 0; i < address.Length; i++)
            {
                DriveValue external = _externalAddresses.FirstOrDefault(p => p.Info.canOpenAddressInfo.index == address[i] && p.Info.canOpenAddressInfo.subIndex == subAddress[i]);
                if (external == null)
                {
                    ret[i] = false;
                    continue;
                }

                external.Value.DisplayValue = values[i];

                if (external.Value is ExternalParameterValue)
                    (external.Value as ExternalParameterValue).ToTarget(context);

                ret[i] = true;
            }
            return ret;
        }

        protected override string LowLevelRead(uint address, uint subAddress, DataType dataType, ICommunicationsContext context)
        {
            // Unmatched addresses read as "0" rather than failing.
            string str = "0";

            DriveValue external = _externalAddresses.FirstOrDefault(p => p.Info.canOpenAddressInfo.index == address && p.Info.canOpenAddressInfo.subIndex == subAddress);
            if (external == null)
                return str;

            if (external.Value is ExternalParameterValue)
                (external.Value as ExternalParameterValue).FromTarget(context);

            // Only a null display value is replaced by the default; an empty string is returned as
            // it is.
            if (external.Value.DisplayValue == null && external.Value is IParameterValue)
                external.Value.DisplayValue = (external.Value as IParameterValue).DisplayDefaultValue;

            return external.Value.DisplayValue;
        }

        /// <summary>
        /// Per-element form of LowLevelRead; unmatched entries yield "0" at their position.
        /// </summary>
        protected override string[] LowLevelMultipleRead(uint[] address, uint[] subAddress, DataType[] dataType, ICommunicationsContext context)
        {
            string[] ret = new string[address.Length];
            for (int i = 0; i < address.Length; i++)
            {
                DriveValue external = _externalAddresses.FirstOrDefault(p => p.Info.canOpenAddressInfo.index == address[i] && p.Info.canOpenAddressInfo.subIndex == subAddress[i]);
                if (external == null)
                {
                    ret[i] = "0";
                    continue;
                }

                if (external.Value is ExternalParameterValue)
                    (external.Value as ExternalParameterValue).FromTarget(context);

                if (external.Value.DisplayValue == null && external.Value is IParameterValue)
                    external.Value.DisplayValue = (external.Value as IParameterValue).DisplayDefaultValue;

                ret[i] = external.Value.DisplayValue;
            }
            return ret;
        }
    }
}
