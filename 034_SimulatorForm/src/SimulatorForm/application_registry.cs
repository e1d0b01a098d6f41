using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using Microsoft.Win32;

namespace SimulatorForm
{
	public partial class simulator_registry
	{
		protected static string registry_prefix = @"Software\BellaDex\MC400\";
		protected static string subkey;

		public static RegistryKey open_key(RegistryKey hive,string path)
		{
			char[] c={'\\'};
			// Empty entries are dropped, so doubled or trailing backslashes add no blank key
			// names; prefix plus "Versions" gives Software, BellaDex, MC400, Versions.
			string[] keys = (registry_prefix+path).Split(c,StringSplitOptions.RemoveEmptyEntries);
			RegistryKey key = hive.OpenSubKey("",true);
			int i = 0;
			if (keys.Length>0)
			{
				while (key != null)
				{
					// Each level is opened writable and created if missing; a null key at any
					// level ends the walk and is returned.
					RegistryKey k = key.OpenSubKey(keys[i],true);
					if (k == null)
					{
						k = key.CreateSubKey(keys[i]);
					}
					key = k;
					i++;
					if (i >= keys.Length)
						break;
				}
			}
			return key;
		}

		public static string get_subkey()
		{
			return(subkey);
		}

		public static void set_subkey(string subkey)
		{
			simulator_registry.subkey = subkey;
			// Rebuilt from the fixed base on every call, so calls replace the subkey rather than
			// nest; set_subkey("A") gives Software\BellaDex\MC400\A\.
			simulator_registry.registry_prefix = string.Format(@"{0}{1}\",@"Software\BellaDex\MC400\",subkey);
		}

		public static void write(string path,string key,string value)
		{
			RegistryKey reg_key = open_key(Microsoft.Win32.Registry.CurrentUser,path);
			
			if (reg_key == null)
			{
				string caption = "MC400Simulator";
				MessageBox.Show("Error opening registry key " + path, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			else
			{
				reg_key.SetValue(key , value,RegistryValueKind.String);
			}
		}

		/// <summary>
		/// The text stored under the current user's key path, or default_value when there is none.
		/// </summary>
		public static string read_string(string key,string value,string default_value)
		{
			RegistryKey reg_key = open_key(Microsoft.Win32.Registry.CurrentUser,key);
			string result = default_value;

			if (reg_key != null)
			{
				object stored = reg_key.GetValue(value);
				if (stored != null)
				{
					result = stored.ToString();
				}
				reg_key.Close();
			}
			return(result);
		}

		public static int read_int32(string key,string value,int default_value)
		{
			int rv;
			// The default is passed as text, so the read_string fallback parses back to
			// default_value.
			if (!Int32.TryParse(read_string(key,value,default_value.ToString()), out rv))
			{
				return(default_value);
			}
			else
			{
				return(rv);
			}
		}
	};

	public partial class application_registration
	{
		/// <summary>
		/// True when this process may write the machine-wide registration. Otherwise the program is
		/// started again elevated with the same switch, and false is returned so that this process
		/// does nothing more.
		/// </summary>
		protected static bool elevate_uac(string argument)
		{
			System.Security.Principal.WindowsPrincipal principal = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent());
			if (principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator))
			{
				return(true);
			}
			try
			{
				System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo(Assembly.GetExecutingAssembly().Location,argument);
				info.UseShellExecute = true;
				info.Verb = "runas";
				System.Diagnostics.Process process = System.Diagnostics.Process.Start(info);
				if (process != null)
				{
					process.WaitForExit();
				}
			}
			catch (Exception ex)
			{
				string caption = "MC400Simulator";
				MessageBox.Show(ex.Message, caption);
			}
			return(false);
		}

		/// <summary>
		/// Deletes the current user's settings of one simulator instance (its subkey).
		/// </summary>
		public static bool remove_application_settings(string subkey)
		{
			bool result=false;
			try
			{
				Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\BellaDex\MC400\"+subkey,false);
				result=true;
			}
			catch (Exception ex)
			{
				string caption = "MC400Simulator";
				MessageBox.Show(ex.Message, caption);
			}
			return(result);
		}

		/// <summary>
		/// Unregisters this installation and deletes the current user's settings of every instance.
		/// </summary>
		public static bool remove_application(string reason)
		{
			bool result=false;
			if (elevate_uac("/remove"))
			{
				unregister_application(reason);
				try
				{
					Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\BellaDex\MC400",false);
					result=true;
				}
				catch (Exception ex)
				{
					string format = "{0} deleting registry SubKeyTree {1}\n";
					reason+=string.Format(format,ex.Message,@"Software\BellaDex\MC400");
				}
			}
			return(result);
		}

	protected static string version()
		{
			string result=null;
			string[] v,r;

			try
			{
				string file = Assembly.GetExecutingAssembly().Location;
				string temp = System.Diagnostics.FileVersionInfo.GetVersionInfo(file).FileVersion;
				string lib_path = Path.Combine(Path.GetDirectoryName(file),"MC400SimulatorLib.dll");
				string needed = System.Diagnostics.FileVersionInfo.GetVersionInfo(lib_path).FileVersion;
				// Both file versions are split on commas (or the dots of a .NET file version) and compared field by field until one
				// differs.
				r = temp.Split(new char[]{',','.'});
				v = needed.Split(new char[]{',','.'});

				int j=0;
				int res = 0;
				while(res==0)
				{
					if (j>= r.Length || j >= v.Length) break;
					Int32 tmp = -Int32.Parse(v[j]);
					res = Int32.Parse(r[j])+tmp;
					j++;
				}
				// The higher version wins: 1,2,3,4 against 1,2,4,0 stops at the third field with
				// -1, so the library's version is kept and returned as 1.2.4.0.
				if (res>0)
					result=temp;
				if (res<0)
					result=needed;
				// With all shared fields equal, the version with more fields wins, and identical
				// versions give the program's own.
				if (res==0)
				{
					if (r.Length>v.Length)
						result=temp;
					else if (r.Length<v.Length)
						result=needed;
					else
						result=temp;
				}
			}
			catch (Exception ex)
			{
				string caption = "MC400Simulator";
				MessageBox.Show(ex.Message+ex.StackTrace, caption);
			}
			return(result?.Replace(',','.'));
		}

		public static bool register_application(string reason)
		{
			bool result=false;
			if (elevate_uac("/register"))
			{
				string ver=version();
				RegistryKey key = simulator_registry.open_key(hive,"Versions");
				if (key!=null)
				{
					try
					{
						// The value name is the full path of this assembly, so each install
						// location keeps its own entry under Versions.
						key.SetValue(Assembly.GetExecutingAssembly().Location,ver,RegistryValueKind.String);
						result=true;
					}
					catch(Exception ex)
					{
						object[] list = {
											ex.Message,
											key.ToString(),
											ver,
											Assembly.GetExecutingAssembly().Location
						};
						reason+=string.Format("{0} settting registry value {1}\\{2}={3}\n",list);	
					}
				}
			}
			return(result);
		}

		/// <summary>
		/// Registration data lives machine-wide, unlike write, which uses the current user.
		/// </summary>
		protected static RegistryKey hive = Microsoft.Win32.Registry.LocalMachine;

		public static bool delete_value(string key,string value,string reason)
		{
			bool result=false;
			RegistryKey reg_key = hive.OpenSubKey(key,true) ;
			// A missing key counts as success, since there is nothing to delete.
			if (reg_key == null)
			{
				result=true;
			}
			else
			{
				try
				{
					reg_key.DeleteValue(value);
					result=true;
				}
				catch (Exception ex)
				{
					string format = "{0} deleting registry value {1}\\{2}\n";
					reason+=string.Format(format,ex.Message,reg_key.ToString(),value);
				}
			}
			return(result);
		}

		public static bool delete_key(string parent_key,string key,string reason)
		{
			bool result=false;
			RegistryKey reg_parent_key = hive.OpenSubKey(parent_key,true) ;
			if (reg_parent_key == null)
			{
				result=true;
			}
			else
			{
				RegistryKey reg_key = reg_parent_key.OpenSubKey(key,false);
				if (reg_key == null)
				{
					result=true;
				}
				else
				{
					// Only an empty key is removed, so Versions, MC400 and BellaDex go in turn
					// only once nothing else is left in them.
					if (reg_key.GetSubKeyNames().Length==0 && reg_key.ValueCount == 0)
					{
						try
						{
							reg_parent_key.DeleteSubKeyTree(key);
							result=true;
						}
						catch (Exception ex)
						{
							string format = "{0} deleting registry SubKeyTree {1}\\{2}\n";
							reason+=string.Format(format,ex.Message,reg_parent_key.ToString(),key);
						}
					}
					else
					{
						string format = "Cannot delete SubKeyTree {0} as it is not empty\n";
						reason+=string.Format(format,reg_key.ToString());
						result=false;
					}
				}
			}
			return(result);
		}

		public static bool unregister_application(string reason)
		{
			bool result=false;
			if (elevate_uac("/unregister"))
			{
				delete_value(@"Software\BellaDex\MC400\Versions",Assembly.GetExecutingAssembly().Location,reason);
				if (delete_key(@"Software\BellaDex\MC400","Versions",reason))
				{
					if (delete_key(@"Software\BellaDex","MC400",reason))
					{
						delete_key(@"Software","BellaDex",reason);
					}
				}
			}
			result=true;
			return(result);
		}

	};

}
