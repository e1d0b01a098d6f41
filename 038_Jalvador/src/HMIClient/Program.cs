/*
 * Starts the HMI client and supplies its support classes. Main loads the configuration file beside
 * the program and lets command-line switches override it. It then builds the engine form and hands
 * it to CasingDLLHelper.LoadCasing, which may wrap it in a casing form loaded by reflection, and
 * runs whichever form comes back. CasingDLLHelper.GetCasingDLLs scans the program folder inside a
 * temporary AppDomain for DLLs that define the casing type and reports their file names, display
 * names and icons. SystemIPAddress writes static IP settings into an adapter's registry TcpIp key
 * and asks the NDIS device to rebind that adapter.
 */
#region usings

using System;
using System.Windows.Forms;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using System.Reflection;
using System.Drawing;
using System.Collections.Generic;

using Jalvador.HMI;
using Jalvador.HMI.Support;


#endregion


namespace Jalvador.HMIClient
{
	/// <summary>
	/// Deriving from MarshalByRefObject lets an instance created in another AppDomain be called
	/// through a proxy, which is how GetCasingDLLs runs EnumDlls inside its temporary domain.
	/// </summary>
	internal class CasingDLLHelper : MarshalByRefObject
	{
		/// <summary>
		/// A null lease keeps the remoting infrastructure from disconnecting the proxy during a
		/// long scan. The object's life ends when its domain is unloaded in GetCasingDLLs.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			// Never expire this lifetime
			return null;
		}


        /// <summary>
        /// A casing DLL must define a type with this full name and a public EmbedScreen method
        /// taking the screen. It may also define GetScreenSize returning a Size.
        /// </summary>
        private const string EmbedFnName = "EmbedScreen";
        private const string GetScreenSizeFnName = "GetScreenSize";
        private const string CasingFormTypeName = "Jalvador.HMI.Casing.CaseForm";


        /// <summary>
        /// Returns the form to run. That is the screen itself when CasingUI is empty or anything
        /// fails, and otherwise the casing form with the screen embedded. Failures are shown in a
        /// message box rather than thrown, so startup always continues.
        /// </summary>
        public static Form LoadCasing(JalvadorEngineConfig config, JalvadorEngineForm screen)
        {
            if (String.IsNullOrEmpty(config.CasingUI))
                return screen;

            try
            {
                // CasingUI is resolved against the program folder. Path.Combine returns CasingUI
                // unchanged if it is an absolute path.
                string dir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
                Assembly assembly = Assembly.LoadFile(Path.Combine(dir, config.CasingUI));
                // Passing true makes a missing type throw, so that case ends up in the catch below
                // like every other failure.
                Type formType = assembly.GetType(CasingFormTypeName, true);
                Form caseForm = (Activator.CreateInstance(formType) as Form);

                // First set the target screen
                MethodInfo embedScreen = formType.GetMethod(EmbedFnName);
                if (embedScreen == null)
                {
                    throw new ApplicationException(String.Format("'{0}' not implemented by type '{1}'", EmbedFnName, CasingFormTypeName));
                }
                embedScreen.Invoke(caseForm, new object[] { screen });

                // Configure the screen size last because it calls Show()
                MethodInfo getScreenSize = formType.GetMethod(GetScreenSizeFnName);
                if (getScreenSize != null)
                {
                    // The returned object is unboxed to Size, so a method returning any other type
                    // throws InvalidCastException and is handled by the catch.
                    Size screenSize = (Size)getScreenSize.Invoke(caseForm, null);
                    screen.SetFixedClientSize(screenSize);
                }

                return caseForm;
            }
            catch (Exception ex)
            {
                // Only the exception message is shown, and execution falls through to return the
                // bare screen.
                MessageBox.Show(String.Format("Cannot load casing implementation '{0}' due to: {1}", config.CasingUI, ex.Message));
            }

            return screen;
        }


        /// <summary>
        /// The struct is serializable, so the array EnumDlls builds in the temporary domain is
        /// copied by value back to the caller before that domain is unloaded.
        /// </summary>
        [Serializable]
        public struct Info
        {
            private string _dllPath;
            private string _casingName;
            /// <summary>
            /// Holds the casing form's icon in .ico format, or null when the type has no
            /// "$this.Icon" resource.
            /// </summary>
            private MemoryStream _iconMemo;


            public string DllPath
            {
                get { return _dllPath; }
            }

            public string CasingName
            {
                get { return _casingName; }
            }

            public MemoryStream IconMemo
            {
                get { return _iconMemo; }
            }


            public Info(string dllPath, string casingName, MemoryStream iconMemo)
            {
                _dllPath = dllPath;
                _casingName = casingName;
                _iconMemo = iconMemo;
            }
        }


        /// <summary>
        /// Assemblies cannot be unloaded one by one, so every candidate DLL is loaded inside a
        /// throwaway domain that is unloaded afterwards. Returns null if the scan fails, or an
        /// empty array when no DLL defines the casing type.
        /// </summary>
        public static Info[] GetCasingDLLs()
        {
           AppDomain tempDomain = null;

           try
           {
              tempDomain = AppDomain.CreateDomain("CheckForCasing");
              CasingDLLHelper helper = Utilities.CreateInstanceCrossDomain<CasingDLLHelper>(tempDomain);

              // EnumDlls runs in tempDomain through the proxy. The current domain is passed so the
              // icon streams can be created there.
              return helper.EnumDlls(AppDomain.CurrentDomain);
           }
           catch (Exception ex)
           {
              TelteRix.WriteLine("Failed to enumerate casing DLLs: " + ex.Message);
              return null;
           }
           finally
           {
              // Runs after the return value has already been copied out, so unloading the domain
              // never affects the result.
              if (tempDomain != null)
              {
                 AppDomain.Unload(tempDomain);
              }
           }
        }

        /// <summary>
        /// Keeps each DLL that defines the casing type. Its display name is the first non-empty
        /// value among the type's Description attribute, the assembly's description, title and
        /// product, and finally the file name. For example, Foo.dll with none of these attributes
        /// is named "Foo". A DLL that fails to load or inspect is skipped by the empty catch.
        /// </summary>
        Info[] EnumDlls(AppDomain mainDomain)
        {
           List<Info> infoList = new List<Info>();
            string dir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            DirectoryInfo dirInfo = new DirectoryInfo(dir);
            FileInfo[] files = dirInfo.GetFiles("*.dll");
            foreach (FileInfo file in files)
            {
                try
                {
                    // LoadFrom loads the assembly into this method's domain, the temporary one
                    // when it is called from GetCasingDLLs.
                    Assembly asm = Assembly.LoadFrom(file.FullName);
                    Type globType = asm.GetType(CasingFormTypeName);
                    if (globType != null)
                    {
                        // Found the type we're looking for

                        // Get the plugin's name
                        string name = null;
                        if (string.IsNullOrEmpty(name))
                        {
                            object[] attrs = globType.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
                            if (attrs.Length > 0)
                            {
                                System.ComponentModel.DescriptionAttribute desc = attrs[0] as System.ComponentModel.DescriptionAttribute;
                                if (desc != null)
                                {
                                    name = desc.Description;
                                }
                            }
                        }

                        if (string.IsNullOrEmpty(name))
                        {
                            object[] attrs = asm.GetCustomAttributes(typeof(System.Reflection.AssemblyDescriptionAttribute), false);
                            if (attrs.Length > 0)
                            {
                                AssemblyDescriptionAttribute desc = attrs[0] as AssemblyDescriptionAttribute;
                                if (desc != null)
                                {
                                    name = desc.Description;
                                }
                            }
                        }

                        if (string.IsNullOrEmpty(name))
                        {
                            object[] attrs = asm.GetCustomAttributes(typeof(System.Reflection.AssemblyTitleAttribute), false);
                            if (attrs.Length > 0)
                            {
                                AssemblyTitleAttribute desc = attrs[0] as AssemblyTitleAttribute;
                                if (desc != null)
                                {
                                    name = desc.Title;
                                }
                            }
                        }

                        if (string.IsNullOrEmpty(name))
                        {
                            object[] attrs = asm.GetCustomAttributes(typeof(System.Reflection.AssemblyProductAttribute), false);
                            if (attrs.Length > 0)
                            {
                                AssemblyProductAttribute desc = attrs[0] as AssemblyProductAttribute;
                                if (desc != null)
                                {
                                    name = desc.Product;
                                }
                            }
                        }

                        if (string.IsNullOrEmpty(name))
                        {
                            name = Path.GetFileNameWithoutExtension(file.Name);
                        }

                        // Get the plugin's icon
                        System.Resources.ResourceManager manager = new System.Resources.ResourceManager(globType);
                        Icon icon = manager.GetObject("$this.Icon") as Icon;

                        MemoryStream jpegStream = null;
                        if (icon != null)
                        {
                           // The stream is requested from the main domain, so it can outlive the
                           // temporary domain once it is referenced from the returned Info.
                           jpegStream = Utilities.CreateInstanceCrossDomain<MemoryStream>(mainDomain);
                           // Icon.Save writes .ico data and leaves the stream position at its end.
                           icon.Save(jpegStream);                            
                        }

                        // Only the file name is stored, matching LoadCasing, which combines
                        // CasingUI with the program folder.
                        infoList.Add(new Info(file.Name, name, jpegStream));
                    }
                }
                catch
                {
                }
            }

            return infoList.ToArray();            
        }
    }

    public class SystemIPAddress
    {
        private const uint HKEY_LOCAL_MACHINE = 0x80000002;
        private const uint KEY_ALL_ACCESS = 0xF003F;
        private const uint ERROR_SUCCESS = 0;
        private const uint IOCTL_NDIS_REBIND_ADAPTER = 0x17002E;

        /// <summary>
        /// Adapter names tried in this order. The first for which SetIP returns true ends the
        /// search.
        /// </summary>
        public String[] NIC_NAME = { "DM9ISA1", "DM9CE1", "EMAC1", "CPSW3G2", "SMSC92211" };

        /// <summary>
        /// Returns 0 whether or not any adapter accepted the settings, so the outcome appears only
        /// in the log.
        /// </summary>
        public uint AddIPAddress(string IPAddress, string SubnetMask, string Gateway, int ifIndex)
        {
            TelteRix.WriteLine("Setting IP address to {0}", IPAddress);
            foreach (String adaptor in NIC_NAME)
            {
                if (SetIP(adaptor, IPAddress, SubnetMask, Gateway))
                {
                    TelteRix.WriteLine("IP Address of Device set successfully");
                    return 0;
                }
            }
            return 0;
        }

        /// <summary>
        /// Writes the address, subnet mask and gateway under HKLM\Comm\&lt;adapter&gt;\Parms\TcpIp
        /// with DHCP turned off. Only if any value changed does it flush the key and rebind the
        /// adapter through the NDIS device. Returns false when the key cannot be opened, the rebind
        /// fails or an exception occurs, and true otherwise.
        /// </summary>
        public static bool SetIP(string z_Adapter, string z_IPAddress, string z_SubnetMask, string z_DefaultGateway)
        {
			string sSubKeyName = "Comm\\"+z_Adapter+"\\Parms\\TcpIp";  // HKLM must not be prefixed
            UInt32 nRet;
            uint nhSubKey = 0;
            // Obtain the handle to the subkey with KEY_ALL_ACCESS rights
            nRet = Win32.RegOpenKeyEx(HKEY_LOCAL_MACHINE, sSubKeyName, 0, KEY_ALL_ACCESS, out nhSubKey);
            if (nRet != ERROR_SUCCESS)
            {
                TelteRix.WriteLine("Exception: Could not open HTLK\\" + sSubKeyName);
                return false;
            }

            // Update the new IP address, subnet mask and default gateway
            bool bChanged = false;
            // The non-short-circuiting |= makes all four updates run even after one has already
            // reported a change.
            bChanged |= Win32.RegUpdateValueEx(nhSubKey, "EnableDHCP", 0u);
            bChanged |= Win32.RegUpdateValueEx(nhSubKey, "IpAddress", z_IPAddress);
            bChanged |= Win32.RegUpdateValueEx(nhSubKey, "Subnetmask", z_SubnetMask);
            bChanged |= Win32.RegUpdateValueEx(nhSubKey, "DefaultGateway", z_DefaultGateway);
            Win32.RegCloseKey(nhSubKey);

            // When no update reports a change, nothing is rebound and true is still returned, so
            // AddIPAddress stops at this adapter.
            if (!bChanged)
            {
                TelteRix.WriteLine("Registry not changed");
                return true;
            }

            // Take IP change into effect
            Win32.RegFlushKey(HKEY_LOCAL_MACHINE);
            try
            {
                IntPtr hfile = Win32.CreateFile("NDS0:",
                                    Win32.FileAccess.ReadControl | Win32.FileAccess.Synchronize |
                                    Win32.FileAccess.FILE_READ_DATA | Win32.FileAccess.FILE_WRITE_DATA | Win32.FileAccess.FILE_APPEND_DATA |
                                    Win32.FileAccess.FILE_READ_EA | Win32.FileAccess.FILE_WRITE_EA |
                                    Win32.FileAccess.FILE_READ_ATTRIBUTES | Win32.FileAccess.FILE_WRITE_ATTRIBUTES,
                                FileShare.None, UIntPtr.Zero, FileMode.Open, 0, UIntPtr.Zero);
                // With a zero handle only a log line is written, and SetIP still returns true.
                if (IntPtr.Zero == hfile)
                {
                    TelteRix.WriteLine("Invalid handle returned from CreateFile");
                }
                else
                {
                    uint dw = 0;
                    // The buffer holds the UTF-16 adapter name followed by two null characters.
                    // For "EMAC1" (5 chars) it is 14 bytes: bytes 0-9 hold the name, 10-11 stay
                    // zero from allocation, and 12-13 are zeroed below.
                    byte[] drivernameansi = new byte[(z_Adapter.Length + 2) * 2];
                    Encoding.Unicode.GetBytes(z_Adapter, 0, z_Adapter.Length, drivernameansi, 0);
                    drivernameansi[((z_Adapter.Length + 1) * 2)] = 0;
                    drivernameansi[((z_Adapter.Length + 1) * 2) + 1] = 0;
                    TelteRix.WriteLine("Attempting to rebind with DeviceIoControl");
                    // The buffer is the only input and no output is requested. On failure
                    // GetLastError supplies the code that is logged.
                    if (!Win32.DeviceIoControl(hfile, IOCTL_NDIS_REBIND_ADAPTER, drivernameansi, drivernameansi.Length, null, 0, ref dw, IntPtr.Zero))
                    {
                        int cxError = Win32.GetLastError();
                        TelteRix.WriteLine("Adapter Rebind failed" + cxError);
                        return false;
                    }
                    TelteRix.WriteLine("Adapter Rebound successfully");
                }
                Win32.CloseHandle(hfile);
            }
            catch (Exception ex)
            {
                TelteRix.WriteLine("Exception:" + ex.Message);
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// The HMI client program: reads its configuration (JalvadorConfig.tgi beside the program),
    /// creates the engine form, puts it into the configured casing and runs it. Arguments:
    /// -designdev (the designer's development mode) and -mcaddress:&lt;ip&gt; (the controller to use).
    /// </summary>
    internal static class Program
    {
        /// <summary>The folder the client keeps its files in: the program's folder.</summary>
        public static readonly string DISK_NAME = Path.GetDirectoryName(typeof(Program).Assembly.Location);
        public static readonly string CONFIG_PATH = Path.Combine(DISK_NAME, JalvadorEngineForm.NEW_TGI_FILENAME);
        public static readonly string VERSION_PATH = Path.Combine(DISK_NAME, "Uniplay.dat");
        public static readonly string CONNECTION_LIST_PATH = Path.Combine(DISK_NAME, "MCAddressList.txt");

        /// <summary>
        /// Set once in Main and read by other code through these static fields.
        /// </summary>
        public static JalvadorEngineConfig config;
        public static JalvadorEngineForm MainWindow;
        /// <summary>True only when the controls run inside the designer, never in this program.</summary>
        public static bool DesignerMode;
        /// <summary>
        /// Returned by Main as the process exit code once Application.Run ends; it stays 0 unless
        /// other code sets it.
        /// </summary>
        public static int exitValue;

        public static Version Version
        {
            // Parses the shared version string on every call, so a malformed string throws here.
            get { return new Version(Jalvador.SharedCode.VersionInfo.Version); }
        }

        /// <summary>The date the program file was built (written).</summary>
        public static DateTime BuildDate
        {
            get { return File.GetLastWriteTime(typeof(Program).Assembly.Location); }
        }

        public static string TECPVersionStr
        {
            // The TECP part is fixed at 0.2. For example, engine version 3.1 gives "3.1 (TECP
            // 0.2)".
            get { return String.Format("{0}.{1} (TECP {2}.{3})", Jalvador.TECP.Constants.ENGINE_VERSION_MAJOR, Jalvador.TECP.Constants.ENGINE_VERSION_MINOR, 0, 2); }
        }

        /// <summary>The version the native ECD library reports, or "n/a" where it is missing.</summary>
        public static string ECDVersionStr
        {
            get
            {
                try
                {
                    // The ?? covers a null result, while the catch covers the library being
                    // unavailable.
                    return ECD_Helper.GetInfoString("version") ?? "n/a";
                }
                catch (Exception ex)
                {
                    TelteRix.WriteLine("ECD library not available: " + ex.Message);
                    return "n/a";
                }
            }
        }

        [STAThread]
        static int Main(string[] args)
        {
            // The file is loaded before the arguments are read, so command-line switches override
            // values from the file.
            config = new JalvadorEngineConfig();
            config.Load(CONFIG_PATH);
            config.ConfigFilename = CONFIG_PATH;

            foreach (string arg in args)
            {
                // TrimStart removes any number of leading '-' or '/', so "-designdev",
                // "--designdev" and "/designdev" all match, ignoring case. Unknown arguments are
                // ignored.
                string a = arg.TrimStart('-', '/');
                if (String.Equals(a, "designdev", StringComparison.OrdinalIgnoreCase))
                {
                    config.DesignDeveloperMode = true;
                }
                else if (a.StartsWith("mcaddress:", StringComparison.OrdinalIgnoreCase))
                {
                    string ip = a.Substring("mcaddress:".Length);
                    // An invalid address is ignored silently, keeping the address from the
                    // configuration file.
                    if (JalvadorEngineConfig.ValidateAddress(ip))
                        config.MCAddress = ip;
                }
            }

            // the folder the designs fetched from the controller are kept in
            Directory.CreateDirectory(config.TGDDirectory);

            // EnableVisualStyles has to be called before any form is created to take effect.
            Application.EnableVisualStyles();
            MainWindow = new JalvadorEngineForm(config, Size.Empty);
            // Runs whichever form LoadCasing returns. Closing it ends the message loop, and Main
            // then returns exitValue.
            Form form = CasingDLLHelper.LoadCasing(config, MainWindow);
            Application.Run(form);
            return exitValue;
        }
    }
} // end of namespace Jalvador.HMIClient
