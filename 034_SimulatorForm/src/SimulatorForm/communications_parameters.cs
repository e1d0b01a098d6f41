using System;
using System.Xml;
using System.IO.Pipes;
using System.Threading;
using System.Net;

namespace SimulatorForm
{
    public partial class communications_parameters
    {
        protected XmlDocument parameters;
        protected unsafe void* pipe_server_handle;
        protected string pipe_name;
        protected volatile int pipe_run;
        protected volatile int pipe_running;

        protected delegate void invoke_pipe_command(string command);

        protected static parameter_tag[] tag;
        #region pipe commands

        /// <summary>
        /// Static entry point so a thread can be started with the instance passed as its state
        /// object.
        /// </summary>
        protected static void pipe_thread(Object data)
        {
            ((communications_parameters)data).pipe_thread();
        }

        protected void pipe_command(string command)
        {
            // Assumes the first open form is the Main window.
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
            // uint.MaxValue marks "no IPv4 address found" and is returned as is when the host has
            // only non-IPv4 addresses.
            uint ip = uint.MaxValue;

            // The all-zero address is mapped to 0 directly, without a DNS lookup.
            if (0 == String.Compare(host, "0.0.0.0"))
            {
                ip = 0;
            }
            else
            {
                IPAddress[] addresslist = Dns.GetHostAddresses(host);
                int i = 0;

                if (0 < addresslist.Length)
                {
                    // Stops at the first 4-byte address, so IPv6 entries are skipped and the first
                    // IPv4 one wins.
                    while (uint.MaxValue == ip)
                    {
                        byte[] ipv4 = addresslist[i].GetAddressBytes();

                        if (ipv4.Length == 4)
                        {
                            ip = BitConverter.ToUInt32(ipv4, 0);
                        }
                        i++;
                        if (i >= addresslist.Length)
                            break;
                    }
                }
            }
            GC.KeepAlive(this);
            return ip;
        }

        public bool store(string name, string value, bool permanent, string reason)
        {
            int i;
            XmlNode node, root;
            bool ok = false;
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
                    if (permanent)
                    {
                        // Only names found in the tag table are written to the registry. Other
                        // names stay in the XML document only.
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
                    // Storing a hostname also stores its resolved ip_address through a nested
                    // call. The lock on parameters is re-entrant for the same thread, so the inner
                    // store does not block.
                    if (0 == String.Compare(name, "hostname"))
                    {
                        uint ip;
                        string ip_name;
                        ip = resolve_hostname(value);
                        ip_name = "ip_address";
                        ok = store(ip_name, ip.ToString(), permanent, reason);
                    }
                    else
                    {
                        ok = true;
                    }
                }
                catch (Exception e)
                {
                    string format = "{0} storing XML tag <{1}>{2}</{1}>\n";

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
            // Clearing pipe_run asks the pipe thread to finish. The loop then waits until it
            // reports pipe_running as zero.
            pipe_run = 0;
            if (pipe_running != 0)
            {
                while (pipe_running != 0)
                {
                    // Keeps processing window messages while waiting, so the UI stays responsive
                    // during the wait.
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
                // Parameters are rebuilt from an empty simulator root on every load, so nothing
                // carries over from an earlier call.
                this.parameters = new XmlDocument();
                this.parameters.LoadXml("<simulator/>");
                // Argument parsing stops at the first failed store.
                for (i = 0; ok && (i < args.Length); i++)
                {
                    option = args[i].Split('=');
                    int n = option.Length;
                    // Only exactly one '=' is accepted, so a value that itself contains '=' is
                    // reported as unknown.
                    if (n == 2)
                    {
                        int j;
                        for (j = 0; j < tag.Length; j++)
                        {
                            if (0 == String.Compare(tag[j].command_tag, option[0]))
                            {
                                break;
                            }
                        }
                        if (j < tag.Length)
                        {
                            value = option[1];
                            ok &= store(tag[j].xml_tag, value, false, reason);
                        }
                        else
                        {
                            reason += "Unknown parameter " + args[i] + "\n";
                        }
                    }
                    else if (n == 1)
                    {
                        // Switches are matched case-insensitively, while name=value names are
                        // compared case-sensitively against command_tag.
                        option[0] = option[0].ToLower();

                        if (0 == String.Compare(option[0], "/register"))
                        {
                            ok = application_registration.register_application(reason);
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
                            // A start, stop or minimize switch is passed on through send_command,
                            // and this process does not go on starting up.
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
                        // The shared "default" subkey is used whenever either the port or the
                        // address was not given.
                        sub_key = "default";
                        simulator_registry.set_subkey(sub_key);
                        if (null == port)
                        {
                            port_value = simulator_registry.read_string("Ports", "MPE", "23");
                            store("mpe_port", port_value, false, reason);
                        }
                        if (null == ip)
                        {
                            port_value = simulator_registry.read_string("Ports", "Hostname", "127.0.0.1");
                            ip_text = "127.0.0.1";
                            store("ip_address", ip_text, false, reason);
                        }
                    }
                    // The flash and SD card defaults depend on sub_key, so they must be set before
                    // the fallback loop below reads default_value.
                    for (i = 0; i < tag.Length; i++)
                    {
                        if (0 == String.Compare(tag[i].xml_tag, "flash_file"))
                        {
                            break;
                        }
                    }
                    if (i < tag.Length)
                    {
                        tag[i].default_value = String.Format("{0}\\BellaDex\\Simulator\\{1}\\simulator.flash",
                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), sub_key);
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
                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), sub_key);
                    }
                    // these are backup, default values for when missing from command string and XML document
                    for (i = 0; ok && (i < tag.Length); i++)
                    {
                        // Only tags that have an XML name, a registry key and a registry value
                        // name get a fallback.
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

                                // A value stored in the registry takes precedence, and
                                // default_value is used only when the registry has none.
                                store(xml_tag, simulator_registry.read_string(registry_key, registry_value, value), false, reason);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string titel = " processing parameters";

                reason += e.Message + titel;
                ok = false;
            }
            // Any collected message is shown. It is shown as an error if loading failed and as a
            // warning otherwise.
            if (0 != reason.Length)
            {
                System.Windows.Forms.MessageBoxIcon icon;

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

            // Returns true only when no switch or bad argument was seen. Register, remove and
            // pipe-command switches all make the caller see false.
            return (true == send) && (true == ok);
        }
    }
}
