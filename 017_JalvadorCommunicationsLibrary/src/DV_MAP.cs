/*
 * Asks the controller for its DV_MAP listing and turns each line that names an EtherCAT module
 * channel into a DvChannel. Channels on the same slot and auto-increment address share one
 * DvSource object, so callers can group channels by comparing sources. Lines that do not match the
 * pattern are ignored. The caller's list is cleared only after the command succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Jalvador.CommunicationsLibrary
{
    public class DV_MAP : Command
    {
        /// <summary>
        /// Matches lines such as "3 : ECAT Module @ Slot 0 (Auto Inc Address = 2)", ignoring case.
        /// The slot may carry a minus sign, while the index and the address are plain digits.
        /// </summary>
        static readonly Regex s_channelEcat = new Regex(@"^\s*(?<index>[\d]+)\s*:\s*ECAT Module @ Slot\s+(?<slot>[\-\d]+)\s*\(Auto Inc Address = (?<address>[\d]+)\)$",
            RegexOptions.Compiled|RegexOptions.IgnoreCase);
        
        public enum DvSourceType
        {
            Virtual = -1,
            EtherCAT = 0,
            /// <summary>Source type 0 (slot and device address) as 047's slices name it.</summary>
            ANALOG = 0
        }

        public class DvSource
        {
            public readonly DvSourceType Type;
            public readonly int Address;
            public readonly int SubAddress;

            public DvSource(DvSourceType type, int address, int subAddress)
            {
                this.Type = type;
                this.Address = address;
                this.SubAddress = subAddress;
            }
        }

        public class DvChannel
        {
            public readonly int Index;
            public readonly DvSource Source;

            public DvChannel(int index, DvSource source)
            {
                this.Index = index;
                this.Source = source;
            }
        }

        public static bool ExecuteGet(CommandQueue commandQueue, IList<DvChannel> channels, ICommunicationsContext context)
        {
            string response = string.Empty;
            if (!Execute(commandQueue, "DV_MAP", out response, context))
            {
                return false;
            }
            channels.Clear();
            // Only '\r' splits the lines. A '\n' left at the start of a line is absorbed by the
            // pattern's leading \s*, so CR/LF replies still match.
            var responseLines = response.Split('\r');
            var sources = new List<DvSource>();
            DvSource curSource = null;
            foreach (var responseLine in responseLines)
            {
                var match = s_channelEcat.Match(responseLine);
                if (match.Success && match.Groups["index"].Success && match.Groups["slot"].Success && match.Groups["address"].Success)
                {
                    int slot = int.Parse(match.Groups["slot"].Value);
                    int auto_inc_address = int.Parse(match.Groups["address"].Value);
                    // The last source is reused while consecutive lines name the same module.
                    // Otherwise the earlier sources are searched, and a new source is created only
                    // if none matches.
                    if (curSource == null || curSource.Type != DvSourceType.EtherCAT || curSource.Address != slot || curSource.SubAddress != auto_inc_address)
                    {
                        curSource = sources.FirstOrDefault((DvSource s) => s.Type == DvSourceType.EtherCAT && s.Address == slot && s.SubAddress == auto_inc_address);
                    }
                    if (curSource == null)
                    {
                        curSource = new DvSource(DvSourceType.EtherCAT, slot, auto_inc_address);
                        sources.Add(curSource);
                    }
                    var channel = new DvChannel(int.Parse(match.Groups["index"].Value), curSource);
                    channels.Add(channel);
                }
            }
            return true;
        }
    }
}
