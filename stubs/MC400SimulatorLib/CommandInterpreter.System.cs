// Stands in for the motion controller (a device): the commands of its firmware (ControllerFirmware) - PROJECT_KEY
// "key", type and SET_ENCRYPTION_KEY(type, "fec", "code") keep the keys given; FEATURE_ENABLE reports the security
// code and the enabled features and refuses every feature code; CHANNEL_WRITE(channel, "text") writes a line on
// that channel of the connections; LOADSYSTEM warns, asks "Continue [Y/N] ?" and takes the system software
// (SystemSoftwareReceiver); STORE writes it to flash; RUN_SYSTEM restarts the controller. While the boot loader
// runs it knows LOADSYSTEM, STORE and RUN_SYSTEM only. Also where the directory's commands
// (CommandInterpreter.Directory.cs) are run from.
using System;
using System.Globalization;
using System.Text;

namespace MC400SimulatorLib
{
    internal sealed partial class CommandInterpreter
    {
        private static readonly string[] bootLoaderCommands = { "LOADSYSTEM", "STORE", "RUN_SYSTEM" };

        private bool SystemStatement(string statement, ControllerSession session, StringBuilder output, bool parseOnly)
        {
            var s = new Scanner(statement, memory);
            string word = s.PeekWord(true);
            if (memory.Firmware.BootMode && Array.IndexOf(bootLoaderCommands, word) < 0)
                throw ControllerError.NotRecognised();
            switch (word)
            {
                case "RENAME": RenameOrCopy(s, false, output, parseOnly); return true;
                case "COPY": RenameOrCopy(s, true, output, parseOnly); return true;
                case "LIST_GLOBAL": ListGlobal(s, output, parseOnly); return true;
                case "LOOKUP": LookupList(s, output, parseOnly); return true;
                case "FUNCTION_LIST": FunctionList(s, output, parseOnly); return true;
                case "PROJECT_KEY": ProjectKey(s, parseOnly); return true;
                case "SET_ENCRYPTION_KEY": EncryptionKey(s, parseOnly); return true;
                case "FEATURE_ENABLE": FeatureEnable(s, output, parseOnly); return true;
                case "CHANNEL_WRITE": ChannelWrite(s, parseOnly); return true;
                case "LOADSYSTEM": LoadSystem(s, session, output, parseOnly); return true;
                case "STORE": Store(s, parseOnly); return true;
                case "RUN_SYSTEM": RunSystem(s, session, parseOnly); return true;
                default: return false;
            }
        }

        // PROJECT_KEY "key", type (-1: no key, "" with it; 0 controller, 1 OEM, 2 user)
        private void ProjectKey(Scanner s, bool parseOnly)
        {
            string key = s.ReadString();
            s.Expect(',');
            int type = s.ReadInteger();
            s.ExpectEnd();
            if (type < -1 || type > 2)
                throw ControllerError.OutOfRange();
            if (parseOnly)
                return;
            memory.Firmware.ProjectKey = key;
            memory.Firmware.ProjectKeyType = type;
        }

        // SET_ENCRYPTION_KEY(type, "fec", "code"): the OEM (1) or user (2) key; the controller's own cannot be set
        private void EncryptionKey(Scanner s, bool parseOnly)
        {
            s.Expect('(');
            int type = s.ReadInteger();
            s.Expect(',');
            string fec = s.ReadString();
            s.Expect(',');
            string code = s.ReadString();
            s.Expect(')');
            s.ExpectEnd();
            if (type != 1 && type != 2)
                throw ControllerError.OutOfRange();
            if (!parseOnly)
                memory.Firmware.EncryptionKeys[type] = Tuple.Create(fec, code);
        }

        // FEATURE_ENABLE prints the security code (the serial number in 14 digits), a confirmation code (the CRC-16 of
        // the security code and the enabled features in 6 hex digits; both forms this build's own) and the enabled
        // features: none, for the controller can check no feature code and refuses every one it is given
        // (FEATURE_ENABLE "code" (feature) or (-1, serial number)).
        private void FeatureEnable(Scanner s, StringBuilder output, bool parseOnly)
        {
            if (!s.AtEnd)
            {
                s.ReadString();
                s.Expect('(');
                do
                    s.ReadInteger();
                while (s.Accept(','));
                s.Expect(')');
                s.ExpectEnd();
                if (!parseOnly)
                    throw new ControllerError(70, "Incorrect value");
                return;
            }
            if (parseOnly)
                return;
            double serial = Scanner.ToNumber(memory.GetSystemVariable(memory.FindSystemVariable("SERIAL_NUMBER"), 0));
            string securityCode = ((long)serial).ToString("D14", CultureInfo.InvariantCulture);
            const string enabled = "none";
            var confirmation = new Crc16();
            confirmation.Add(securityCode + enabled);
            output.AppendFormat("Security code={0}, Confirmation code={1:X6}\r\nEnabled features: {2}\r\n", securityCode, confirmation.Value, enabled);
        }

        // CHANNEL_WRITE(channel, "text"): the text as a line on that channel
        private void ChannelWrite(Scanner s, bool parseOnly)
        {
            s.Expect('(');
            int channel = s.ReadInteger();
            s.Expect(',');
            string text = s.ReadString();
            s.Expect(')');
            s.ExpectEnd();
            if (channel < 0 || channel > 9)
                throw ControllerError.OutOfRange();
            if (!parseOnly)
                memory.Firmware.WriteLine(channel, text);
        }

        // LOADSYSTEM: the warning and the prompt, without ">>"; the key and the system software follow
        private void LoadSystem(Scanner s, ControllerSession session, StringBuilder output, bool parseOnly)
        {
            s.ExpectEnd();
            if (session == null)
                throw new ControllerError(24, "Command is command line only");
            if (parseOnly)
                return;
            output.Append("WARNING: This will stop the controller\r\nContinue [Y/N] ? ");
            session.StartSystemLoad();
        }

        // STORE writes the system software that LOADSYSTEM left in memory to flash. Programs need no STORE here:
        // the controller keeps them in memory that a restart does not clear.
        private void Store(Scanner s, bool parseOnly)
        {
            s.ExpectEnd();
            if (parseOnly || memory.Firmware.Loaded == null)
                return;
            memory.Firmware.Stored = memory.Firmware.Loaded;
            memory.Firmware.Loaded = null;
        }

        // RUN_SYSTEM restarts the controller once it has answered: the system software in flash runs, every
        // connection drops
        private void RunSystem(Scanner s, ControllerSession session, bool parseOnly)
        {
            s.ExpectEnd();
            if (parseOnly)
                return;
            if (session != null)
                session.AfterReply(() => memory.Firmware.Restart(memory.Sync));
            else
                memory.Firmware.Restart(memory.Sync);
        }
    }
}
