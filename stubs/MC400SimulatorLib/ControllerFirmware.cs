// Stands in for the motion controller (a device): what its firmware keeps besides programs and values - the
// project key and the OEM/user encryption keys it was given, its system software (the one loaded by LOADSYSTEM
// and waiting in memory, and the one STORE wrote to flash), whether the boot loader runs (from the confirmed
// LOADSYSTEM until RUN_SYSTEM restarts it) - and the hooks through which it writes on a channel of every
// connection and drops every connection when it restarts.
using System;
using System.Collections.Generic;

namespace MC400SimulatorLib
{
    internal sealed class SystemSoftwareSection
    {
        public uint Address;
        public byte[] Data;
    }

    internal sealed class ControllerFirmware
    {
        public string ProjectKey = string.Empty;
        public int ProjectKeyType = -1;                   // -1: no key, 0 controller, 1 OEM, 2 user
        // the OEM (1) and user (2) encryption keys SET_ENCRYPTION_KEY gave: their FEC and security code
        public readonly Dictionary<int, Tuple<string, string>> EncryptionKeys = new Dictionary<int, Tuple<string, string>>();

        public bool BootMode;                             // the system software stopped, the boot loader runs
        public List<SystemSoftwareSection> Loaded;        // received by LOADSYSTEM, not yet stored
        public List<SystemSoftwareSection> Stored;        // written to flash by STORE: what a restart runs

        public Action<int, string> WriteChannel;          // writes a text on a channel of the connections
        public Action Restarted;                          // drops every connection

        // writes the text as a line on a channel of the connections: channels 8 and 9 end it in LF 0x14, the others
        // in CR LF
        public void WriteLine(int channel, string text)
        {
            WriteChannel?.Invoke(channel, text + (channel >= 8 ? "\n\x14" : "\r\n"));
        }

        // the prompt of the command line: the boot loader's or the system software's
        public string Prompt => BootMode ? "BOOT>" : ">>";

        // RUN_SYSTEM: the boot loader starts the system software in flash; what was loaded and not stored is gone
        public void Restart(object sync)
        {
            lock (sync)
            {
                BootMode = false;
                Loaded = null;
            }
            Restarted?.Invoke();
        }
    }
}
