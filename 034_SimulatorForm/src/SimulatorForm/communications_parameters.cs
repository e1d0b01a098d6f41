/*
 * Holds the simulator's startup parameters in an XML document and serves them to other processes.
 * load builds the document from command-line switches of the form /switch=value. Any value still
 * missing is taken from the registry or from the table default. store keeps hostname and its
 * resolved ip_address in step, and check_parameters and validate_parameters then vet the ports,
 * the address and the paths. run_pipe_server starts a background thread that answers two named
 * pipes keyed by process id: one writes the settings XML, the other takes a one-line command that
 * runs on the UI thread. A second start given a command switch uses send_command to reach the
 * running instances instead.
 */
using System;
using System.Xml;
using System.IO.Pipes;
using System.Threading;
using System.Net;

namespace SimulatorForm
{
    public partial class communications_parameters
    {
        /// <summary>
        /// Document with root element simulator and one child element per parameter, holding text.
        /// Every access locks it, because the pipe thread reads it while the UI thread may be
        /// storing values.
        /// </summary>
        protected XmlDocument parameters;
        protected unsafe void* pipe_server_handle;
        protected string pipe_name;
        /// <summary>
        /// Nonzero keeps the pipe thread looping; stop sets it to 0. It is volatile because one
        /// thread writes it and another polls it.
        /// </summary>
        protected volatile int pipe_run;
        /// <summary>
        /// Set to 1 before the pipe thread starts and cleared in that thread's finally block, so
        /// stop can wait for the thread to end.
        /// </summary>
        protected volatile int pipe_running;

        /// <summary>
        /// Signature of pipe_command, so the pipe thread can queue a command onto the main form's
        /// thread with BeginInvoke.
        /// </summary>
        protected delegate void invoke_pipe_command(string command);

        /// <summary>
        /// Static, so it is shared by every instance. load overwrites the default_value of
        /// flash_file and sdcard_directory, which changes it for all instances.
        /// </summary>
        protected static parameter_tag[] tag;

        /// <summary>
        /// The table of parameters: XML tag, registry key, registry value name, command line switch
        /// and default. A null registry key means the value is never taken from the registry and a
        /// null switch that it cannot be given on the command line. ip_address is always derived
        /// from hostname. 049 names the nagle switch "naggle".
        /// </summary>
        static communications_parameters()
        {
            // Each lookup walks this array from the start and takes the first match by xml_tag or
            // command_tag. flash_file and sdcard_directory start with a null default, which load
            // replaces with a path built from the registry subkey.
            tag = new parameter_tag[] {
                new_tag("hostname",                 "Ports",    "Hostname",             "/hostname",                 "127.0.0.1"),
                new_tag("ip_address",               null,       null,                   null,                        null),
                new_tag("mpe_port",                 "Ports",    "MPE",                  "/mpe_port",                 "23"),
                new_tag("remote_port",              "Ports",    "Remote",               "/remote_port",              "3240"),
                new_tag("hmi_port",                 "Ports",    "HMI",                  "/hmi_port",                 "10000"),
                new_tag("iec_port",                 "Ports",    "IEC",                  "/iec_port",                 "41100"),
                new_tag("text_file_loader_port",    "Ports",    "TextFileLoader",       "/text_file_loader_port",    "10001"),
                new_tag("text_file_loader_np_port", "Ports",    "TextFileLoaderNP",     "/text_file_loader_np_port", "3241"),
                new_tag("modbus_tcp_port",          "Ports",    "ModbusTCP",            "/modbus_tcp_port",          "502"),
                new_tag("nagle",                    "Ports",    "Nagle",                "/naggle",                   "1"),
                new_tag("flash_file",               "Files",    "Flash",                "/flash_file",               null),
                new_tag("sdcard_directory",         "Files",    "SDCard",               "/sdcard_directory",         null),
                new_tag("sdvard_present",           "Settings", "SDCardPresent",        "/sdvard_present",           "1"),
                new_tag("scheduling_type",          "Settings", "SchedulingType",       "/scheduling_type",          "0"),
                new_tag("iconic",                   "Window",   "Iconic",               "/iconic",                   "0"),
                new_tag("maximized",                "Window",   "Maximized",            "/maximized",                "0"),
                new_tag("position",                 "Window",   "Position",             "/position",                 "0 0 0 0")
            };
        }

        unsafe private static parameter_tag new_tag(string xml_tag, string registry_key, string registry_tag, string command_tag, string default_value)
        {
            // A null string fixes to a null pointer, which parameter_tag keeps as a null field.
            fixed (char* xml = xml_tag, key = registry_key, value = registry_tag, command = command_tag, default_text = default_value)
            {
                return new parameter_tag(xml, key, value, command, default_text);
            }
        }

        /// <summary>
        /// The names of the parameters that hold TCP ports; 0 leaves that port unserved except for
        /// mpe_port, which must be given.
        /// </summary>
        protected static string[] port_tag = { "mpe_port", "remote_port", "hmi_port", "iec_port",
                                               "text_file_loader_port", "text_file_loader_np_port", "modbus_tcp_port" };

        /// <summary>
        /// Checks every parameter the simulator needs. On any fault it shows
        /// CommunicationsParameterError with the faults and, as details, all parameters, and
        /// returns false.
        /// </summary>
        public bool validate_parameters()
        {
            // The dialog is shown only when check_parameters returns at least one fault line.
            string message = check_parameters();
            if (0 != message.Length)
            {
                string details;
                lock (parameters)
                {
                    // Puts each element on its own line for the details pane, e.g.
                    // "<simulator><hostname>" becomes "<simulator>" and "<hostname>" on two lines.
                    details = parameters.OuterXml.Replace("><", ">\r\n<");
                }
                CommunicationsParameterError error = new CommunicationsParameterError();
                error.ShowDialog(message, details);
                error.Dispose();
            }
            GC.KeepAlive(this);
            return 0 == message.Length;
        }

        /// <summary>
        /// Returns one line per faulty parameter, or an empty string when all are valid.
        /// </summary>
        public string check_parameters()
        {
            string message = "";
            // Maps each nonzero port already seen to the parameter that claimed it, so a second
            // parameter using the same port is reported.
            System.Collections.Generic.Dictionary<int, string> used = new System.Collections.Generic.Dictionary<int, string>();
            foreach (string name in port_tag)
            {
                string value = read(name);
                int port;
                // A missing value, non-numeric text, a value outside 0..65535, or mpe_port set to
                // 0 is reported as invalid and left out of the duplicate check.
                if ((null == value) || !int.TryParse(value, out port) || (port < 0) || (port > 65535)
                    || ((0 == port) && (name == "mpe_port")))
                {
                    message += String.Format("Invalid value \"{0}\" for parameter {1}: a port number from 0 (not served) to 65535 is needed, and mpe_port cannot be 0\r\n", value, name);
                }
                else if (0 != port)
                {
                    // Port 0 never reaches this check, so several parameters may be 0. With
                    // hmi_port=502 and modbus_tcp_port=502, the second one is reported as already
                    // used by hmi_port.
                    if (used.ContainsKey(port))
                    {
                        message += String.Format("Port {0} of parameter {1} is already used by parameter {2}\r\n", port, name, used[port]);
                    }
                    else
                    {
                        used.Add(port, name);
                    }
                }
            }
            string ip = read("ip_address");
            // ip_address is set only through store("hostname"), so a failed lookup leaves
            // uint.MaxValue there, address returns null, and the message names the hostname.
            if ((null == ip) || (null == address(ip)))
            {
                message += String.Format("Hostname \"{0}\" does not give an IPv4 address\r\n", read("hostname"));
            }
            foreach (string name in new string[] { "flash_file", "sdcard_directory" })
            {
                string value = read(name);
                // Only empty text or characters from GetInvalidPathChars fail here; whether the
                // file or directory exists is not checked.
                if (String.IsNullOrEmpty(value) || (value.IndexOfAny(System.IO.Path.GetInvalidPathChars()) >= 0))
                {
                    message += String.Format("Invalid path \"{0}\" for parameter {1}\r\n", value, name);
                }
            }
            GC.KeepAlive(this);
            return message;
        }

        /// <summary>
        /// The address of an ip_address value: the decimal number resolve_hostname stores, or
        /// dotted text. Null when it is neither or is the "no address" value.
        /// </summary>
        public static IPAddress address(string ip)
        {
            uint value;
            IPAddress result;
            if (uint.TryParse(ip, out value))
            {
                return (uint.MaxValue == value) ? null : new IPAddress(value);
            }
            // Dotted text is accepted only as IPv4; an IPv6 literal falls through to null.
            if (IPAddress.TryParse(ip, out result) && (result.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork))
            {
                return result;
            }
            return null;
        }

        #region pipe commands

        /// <summary>
        /// {0} is the process id; the command pipe uses the same name with "_command" appended, so
        /// a client can find a given instance's pipes from its process id alone.
        /// </summary>
        public const string pipe_name_format = "Jalvador_MC400Simulator_{0}";

        /// <summary>
        /// Starts the thread that serves this process's pipe: the settings pipe that 049's
        /// SimulatorProxy reads, and the command pipe that a second start of the program with
        /// /start, /stop or /minimize writes to.
        /// </summary>
        public bool run_pipe_server()
        {
            // Both flags are set before the thread starts, so a stop called at once still waits
            // for the thread instead of seeing it as not running.
            pipe_name = String.Format(pipe_name_format, System.Diagnostics.Process.GetCurrentProcess().Id);
            pipe_run = 1;
            pipe_running = 1;
            Thread thread = new Thread(new ParameterizedThreadStart(pipe_thread));
            // A background thread does not keep the process alive if the form closes without
            // calling stop.
            thread.IsBackground = true;
            thread.Name = pipe_name;
            thread.Start(this);
            GC.KeepAlive(this);
            return true;
        }

        /// <summary>
        /// The settings as served on the pipe: the parameters' XML, with ip_address as dotted text.
        /// </summary>
        public string settings_xml()
        {
            // The copy is made under the lock, then edited outside it, so rewriting ip_address
            // never changes the stored decimal form that check_parameters and load rely on.
            XmlDocument copy = new XmlDocument();
            lock (parameters)
            {
                copy.LoadXml(parameters.OuterXml);
            }
            XmlNode ip = copy.DocumentElement.SelectSingleNode("ip_address");
            if (null != ip)
            {
                IPAddress ip_address = address(ip.InnerText);
                if (null != ip_address)
                {
                    // A value that address cannot read, such as the no-address marker, is served
                    // unchanged as decimal text.
                    ip.InnerText = ip_address.ToString();
                }
            }
            GC.KeepAlive(this);
            return copy.OuterXml;
        }

        protected void pipe_thread()
        {
            NamedPipeServerStream settings = null;
            NamedPipeServerStream commands = null;
            IAsyncResult settings_wait = null;
            IAsyncResult commands_wait = null;
            try
            {
                // pipe_run is checked only between polls, so after stop clears it the thread ends
                // within about one 100 ms sleep or one pending pipe exchange.
                while (0 != pipe_run)
                {
                    if (null == settings)
                    {
                        // One instance per pipe name is allowed. After each connection the stream
                        // is disposed and set to null, so the next pass creates a fresh server and
                        // waits again.
                        settings = new NamedPipeServerStream(pipe_name, PipeDirection.Out, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                        settings_wait = settings.BeginWaitForConnection(null, null);
                    }
                    if (null == commands)
                    {
                        commands = new NamedPipeServerStream(pipe_name + "_command", PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                        commands_wait = commands.BeginWaitForConnection(null, null);
                    }
                    // When both pipes have a client, settings is served first and the command
                    // waits for the next pass, because this is an else-if chain.
                    if (settings_wait.IsCompleted)
                    {
                        // The reader reads to the end, so the XML is written in UTF-16 and the
                        // pipe closed once it is read.
                        try
                        {
                            settings.EndWaitForConnection(settings_wait);
                            byte[] data = System.Text.Encoding.Unicode.GetBytes(settings_xml());
                            settings.Write(data, 0, data.Length);
                            settings.Flush();
                            // Where WaitForPipeDrain is not supported, the stream is disposed
                            // without waiting for the reader to take the data.
                            try { settings.WaitForPipeDrain(); } catch (PlatformNotSupportedException) { }
                        }
                        catch (System.IO.IOException) { }
                        settings.Dispose();
                        settings = null;
                    }
                    else if (commands_wait.IsCompleted)
                    {
                        string command = null;
                        try
                        {
                            commands.EndWaitForConnection(commands_wait);
                            // Only the first line is read, decoded as UTF-16 little-endian to
                            // match send_command's writer. A client that connects and sends
                            // nothing yields a null command, which is ignored.
                            command = new System.IO.StreamReader(commands, System.Text.Encoding.Unicode).ReadLine();
                        }
                        catch (System.IO.IOException) { }
                        commands.Dispose();
                        commands = null;
                        // The command is dropped when no form is open. Otherwise it is queued with
                        // BeginInvoke because pipe_command works the form's menu handlers, which
                        // must run on the UI thread.
                        if ((null != command) && (0 < System.Windows.Forms.Application.OpenForms.Count))
                        {
                            System.Windows.Forms.Form main = System.Windows.Forms.Application.OpenForms[0];
                            main.BeginInvoke(new invoke_pipe_command(pipe_command), command);
                        }
                    }
                    else
                    {
                        // Neither pipe has a client yet, so the thread polls the async waits again
                        // after 100 ms.
                        Thread.Sleep(100);
                    }
                }
            }
            finally
            {
                if (null != settings) settings.Dispose();
                if (null != commands) commands.Dispose();
                // Cleared even when the loop ends by an exception, so stop never waits forever on
                // a dead thread.
                pipe_running = 0;
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Passes a /start, /stop or /minimize switch to every other running simulator through its
        /// command pipe.
        /// </summary>
        protected void send_command(string command)
        {
            // Only processes whose name matches this program's are tried, plus the Mono runtime's
            // host process below; the current process is skipped by id.
            System.Diagnostics.Process self = System.Diagnostics.Process.GetCurrentProcess();
            System.Collections.Generic.List<System.Diagnostics.Process> processes =
                new System.Collections.Generic.List<System.Diagnostics.Process>(System.Diagnostics.Process.GetProcessesByName(self.ProcessName));
            // Under Mono another program's process has the runtime's name.
            if (null != Type.GetType("Mono.Runtime"))
            {
                processes.AddRange(System.Diagnostics.Process.GetProcessesByName("mono-sgen"));
            }
            foreach (System.Diagnostics.Process process in processes)
            {
                if (process.Id != self.Id)
                {
                    try
                    {
                        // Connect waits at most 1000 ms; a process without the pipe times out or
                        // fails and is skipped by the catch.
                        using (NamedPipeClientStream client = new NamedPipeClientStream(".", String.Format(pipe_name_format, process.Id) + "_command", PipeDirection.Out))
                        {
                            client.Connect(1000);
                            // UTF-16 little-endian without a byte order mark, matching the
                            // Encoding.Unicode reader on the server side.
                            System.IO.StreamWriter writer = new System.IO.StreamWriter(client, new System.Text.UnicodeEncoding(false, false));
                            writer.WriteLine(command);
                            writer.Flush();
                        }
                    }
                    catch (Exception)
                    {
                        // not a simulator, or one without a command pipe
                    }
                }
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// ParameterizedThreadStart passes the instance as an object; this static entry casts it
        /// back and runs the instance loop.
        /// </summary>
        protected static void pipe_thread(Object data)
        {
            ((communications_parameters)data).pipe_thread();
        }

        /// <summary>
        /// Runs on the UI thread through BeginInvoke from the pipe thread and acts on the first
        /// open form, which it takes to be Main.
        /// </summary>
        protected void pipe_command(string command)
        {
            if (command == "/minimize")
            {
                ((Main)System.Windows.Forms.Application.OpenForms[0]).minimizeToolStripMenuItem_Click(this, null);
            }
            else if (command == "/start")
            {
                ((Main)System.Windows.Forms.Application.OpenForms[0]).startToolStripMenuItem_Click(this, null);
            }
            else if (command == "/stop")
            {
                ((Main)System.Windows.Forms.Application.OpenForms[0]).stopToolStripMenuItem_Click(this, null);
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Unknown parameter " + command);
            }
            GC.KeepAlive(this);
        }
        #endregion

        protected uint resolve_hostname(String host)
        {
            // uint.MaxValue is the no-address marker that address and check_parameters test for;
            // it stays when no IPv4 entry is found.
            uint ip = uint.MaxValue;

            if (0 == String.Compare(host, "0.0.0.0"))
            {
                ip = 0;
            }
            else
            {
                // Dns.GetHostAddresses throws for a name that cannot be resolved; store catches
                // that and adds the message to reason.
                IPAddress[] addresslist = Dns.GetHostAddresses(host);
                int i = 0;

                if (0 < addresslist.Length)
                {
                    while (uint.MaxValue == ip)
                    {
                        byte[] ipv4 = addresslist[i].GetAddressBytes();

                        if (ipv4.Length == 4)
                        {
                            ip = BitConverter.ToUInt32(ipv4, 0);
                        }
                        // The loop skips IPv6 entries and stops at the first four-byte address or
                        // at the end of the list.
                        i++;
                        if (i >= addresslist.Length)
                            break;
                    }
                }
            }
            GC.KeepAlive(this);
            return ip;
        }

        public bool store(string name, string value, bool permanent, ref string reason)
        {
            int i;
            XmlNode node, root;
            bool ok = false;
            // Monitor locks are re-entrant, so the nested store of ip_address on the same thread
            // takes this lock again without blocking.
            lock (parameters)
            {
                try
                {
                    root = parameters.DocumentElement;
                    if (null != root)
                    {
                        node = root.SelectSingleNode(name);
                    }
                    else
                    {
                        node = null;
                    }
                    // A new child element is created for an unknown name; an existing one has its
                    // text replaced, so each name appears once.
                    if ((null == node))
                    {
                        XmlElement element = parameters.CreateElement(name);
                        element.InnerText = value;
                        root.AppendChild(element);
                    }
                    else
                    {
                        node.InnerText = value;
                    }
                    // Only a name found in the tag table is written to the registry, under that
                    // entry's registry key and value name.
                    if (permanent)
                    {
                        for (i = 0; i < tag.Length; i++)
                        {
                            if (0 == String.Compare(tag[i].xml_tag, name))
                            {
                                break;
                            }
                        }
                        if (i < tag.Length)
                        {
                            string key, sub_key;
                            key = tag[i].registry_tag;
                            sub_key = tag[i].registry_key;
                            simulator_registry.write(sub_key, key, value);
                        }
                    }
                    // Storing hostname also stores its resolved address as decimal text under
                    // ip_address, with the same permanent flag. The result of that nested store
                    // becomes the result of this call.
                    if (0 == String.Compare(name, "hostname"))
                    {
                        uint ip;
                        string ip_name;
                        ip = resolve_hostname(value);
                        ip_name = "ip_address";
                        ok = store(ip_name, ip.ToString(), permanent, ref reason);
                    }
                    else
                    {
                        ok = true;
                    }
                }
                catch (Exception e)
                {
                    string format = "{0} storing XML tag <{1}>{2}</{1}>\n";

                    // On failure ok stays false and reason grows by one line naming the exception
                    // and the tag.
                    reason += String.Format(format, e.Message, name, value);
                }
            }
            GC.KeepAlive(this);
            return ok;
        }
        public string read(string name)
        {
            return read(parameters, name);
        }
        /// <summary>
        /// Takes the document as an argument so load can read the freshly built document; this
        /// parameter hides the field of the same name. A missing element or root gives null.
        /// </summary>
        public string read(XmlDocument parameters, string name)
        {
            XmlNode node, root;
            string value = null;
            lock (parameters)
            {
                try
                {
                    root = parameters.DocumentElement;
                    if (null != root)
                    {
                        node = root.SelectSingleNode(name);
                    }
                    else
                    {
                        node = null;
                    }
                    if (null != node)
                    {
                        value = node.InnerText;
                    }
                }
                catch (Exception e)
                {
                    string title = "MC400Simulator";

                    System.Windows.Forms.MessageBox.Show(e.Message, title);
                }
            }
            GC.KeepAlive(this);
            return value;
        }
        public void stop()
        {
            // Tells the pipe thread to end, then waits for it to clear pipe_running, pumping UI
            // messages meanwhile so the form stays responsive.
            pipe_run = 0;
            if (pipe_running != 0)
            {
                while (pipe_running != 0)
                {
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                }
            }
            GC.KeepAlive(this);
        }
        public bool load(string[] args)
        {
            int i;
            string reason;
            string[] option;
            bool send = true;
            bool ok = true;

            reason = "";
            XmlDocument parameters = new XmlDocument();
            try
            {
                string value;
                string port, ip;
                this.parameters = new XmlDocument();
                // Every call starts from an empty simulator root, so values from an earlier load
                // are discarded.
                this.parameters.LoadXml("<simulator/>");
                for (i = 0; ok && (i < args.Length); i++)
                {
                    // Split on '=' means a value that itself contains '=' gives more than two
                    // parts and is reported as an unknown parameter.
                    option = args[i].Split('=');
                    int n = option.Length;
                    if (n == 2)
                    {
                        int j;
                        for (j = 0; j < tag.Length; j++)
                        {
                            // Switch names with a value are matched case-sensitively, whereas bare
                            // switches are lowercased first.
                            if (0 == String.Compare(tag[j].command_tag, option[0]))
                            {
                                break;
                            }
                        }
                        if (j < tag.Length)
                        {
                            value = option[1];
                            // ok &= store stops the argument loop at the first value that fails to
                            // store, such as a hostname DNS cannot resolve.
                            ok &= store(tag[j].xml_tag, value, false, ref reason);
                        }
                        else
                        {
                            reason += "Unknown parameter " + args[i] + "\n";
                        }
                    }
                    else if (n == 1)
                    {
                        option[0] = option[0].ToLower();

                        if (0 == String.Compare(option[0], "/register"))
                        {
                            ok = application_registration.register_application(reason);
                            // Register, unregister, remove and command switches clear send, so
                            // load returns false and the caller does not go on to run the
                            // simulator.
                            send = false;
                        }
                        else if (0 == String.Compare(option[0], "/unregister"))
                        {
                            ok = application_registration.unregister_application(reason);
                            send = false;
                        }
                        else if (0 == String.Compare(option[0], "/remove"))
                        {
                            ok = application_registration.remove_application(reason);
                            send = false;
                        }
                        else if ((0 == String.Compare(option[0], "/minimize"))
                            || (0 == String.Compare(option[0], "/start"))
                            || (0 == String.Compare(option[0], "/stop"))
                            )
                        {
                            send_command(option[0]);
                            send = false;
                        }
                        else
                        {
                            reason += "Unknown parameter " + option[0];
                            send = false;
                        }
                    }
                    else
                    {
                        reason += "Unknown parameter " + args[i] + "\n";
                        send = false;
                    }
                }
                if (true == ok)
                {
                    // obtain port and IP address
                    // over ride if not present
                    string key;
                    string port_value;
                    string ip_text;
                    string sub_key;

                    key = "mpe_port";
                    port = read(this.parameters, key);
                    port_value = port;
                    key = "ip_address";
                    ip = read(this.parameters, key);
                    ip_text = ip;
                    sub_key = null;
                    // set up for instance mode : override file locations and registry settings
                    if ((null != port) && (null != ip))
                    {
                        // convert decimal IP to text
                        ip_text = new System.Net.IPAddress(uint.Parse(ip)).ToString();
                        sub_key = String.Format("{0}\\{1}", ip_text, port);
                        simulator_registry.set_subkey(sub_key);
                    }
                    else
                    {
                        // Without both switches the "default" subkey is used, and the missing port
                        // or hostname comes from that subkey or from the built-in values.
                        sub_key = "default";
                        simulator_registry.set_subkey(sub_key);
                        if (null == port)
                        {
                            port_value = simulator_registry.read_string("Ports", "MPE", "23");
                            store("mpe_port", port_value, false, ref reason);
                        }
                        if (null == ip)
                        {
                            ip_text = simulator_registry.read_string("Ports", "Hostname", "127.0.0.1");
                            store("hostname", ip_text, false, ref reason);
                        }
                    }
                    for (i = 0; i < tag.Length; i++)
                    {
                        if (0 == String.Compare(tag[i].xml_tag, "flash_file"))
                        {
                            break;
                        }
                    }
                    if (i < tag.Length)
                    {
                        // The flash file and SD card paths default to a folder under local
                        // application data named by the subkey, so two instance-mode simulators
                        // get separate files. Backslashes are swapped for the platform's
                        // separator.
                        tag[i].default_value = String.Format("{0}\\BellaDex\\Simulator\\{1}\\simulator.flash",
                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), sub_key).Replace('\\', System.IO.Path.DirectorySeparatorChar);
                    }
                    for (i = 0; i < tag.Length; i++)
                    {
                        if (0 == String.Compare(tag[i].xml_tag, "sdcard_directory"))
                        {
                            break;
                        }
                    }
                    if (i < tag.Length)
                    {
                        tag[i].default_value = String.Format("{0}\\BellaDex\\Simulator\\{1}\\SDCARD\\",
                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), sub_key).Replace('\\', System.IO.Path.DirectorySeparatorChar);
                    }
                    // these are backup, default values for when missing from command string and XML document
                    for (i = 0; ok && (i < tag.Length); i++)
                    {
                        // Entries without a registry key, such as ip_address, are skipped;
                        // ip_address is set only as a side effect of storing hostname.
                        if (null != tag[i].xml_tag && (null != tag[i].registry_key) && (null != tag[i].registry_tag))
                        {
                            value = read(this.parameters, tag[i].xml_tag);
                            if ((null == value))
                            {
                                // so apply a registry value or hard coded default value
                                value = tag[i].default_value;
                                string registry_value = tag[i].registry_tag;
                                string registry_key = tag[i].registry_key;
                                string xml_tag = tag[i].xml_tag;

                                // A parameter absent from the command line takes its registry
                                // value, or the table default when the registry has none.
                                store(xml_tag, simulator_registry.read_string(registry_key, registry_value, value), false, ref reason);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string titel = " processing parameters";

                reason += e.Message + titel;
                // An exception here, such as uint.Parse on a bad ip_address, makes load fail with
                // its message added to reason.
                ok = false;
            }
            if (0 != reason.Length)
            {
                System.Windows.Forms.MessageBoxIcon icon;

                // The message box shows an error icon when loading failed and a warning icon when
                // it succeeded but some switches were rejected.
                if (!ok)
                {
                    icon = System.Windows.Forms.MessageBoxIcon.Error;
                }
                else
                {
                    icon = System.Windows.Forms.MessageBoxIcon.Warning;
                }
                System.Windows.Forms.MessageBox.Show(reason, "MC400Simulator", System.Windows.Forms.MessageBoxButtons.OK, icon);
            }
            GC.KeepAlive(this);

            // True only for a normal start with every value stored; any command, registration or
            // unknown bare switch returns false.
            return (true == send) && (true == ok);
        }
    }
}
