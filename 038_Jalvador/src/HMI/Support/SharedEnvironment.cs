/*
 * Holds process-wide HMI settings fixed at startup: the HMI directory, an external flash root, a
 * culture resolved from a locale name, a transmit timeout and a dynamic environment object.
 * InitSingletonInstance builds the single instance that Instance returns; Instance is null until
 * it has run, and each further call replaces it.
 */
using System;
using System.Windows.Forms;
using System.Globalization;

namespace Jalvador.HMI.Support
{
	internal class SharedEnvironment
	{
		private static SharedEnvironment m_instance;
		public readonly string HMIDir;
		private string _FlashRoot;
		public readonly CultureInfo Culture;
		public readonly ulong TransmitTimeout;
		public readonly IDynamicEnvironment Dynamic;

		public static SharedEnvironment Instance
		{
			get { return m_instance;}
		}

		public string FlashRoot
		{
			get
			{
				// Returns the stored root in every case; comparing it with the engine's default
				// directory only decides which trace line is written.
				string root = null;
				if (_FlashRoot != Jalvador.HMIClient.JalvadorEngineConfig._DefaultExternalFlashRootDirectory)
				{
					root = _FlashRoot;
					TelteRix.WriteLine("Use configured external directory " + root);
				}
				if (String.IsNullOrEmpty(root))
				{
					root = _FlashRoot;
					TelteRix.WriteLine("Use default external directory " + root);
				}
				return root;
			}
			private set { _FlashRoot = value; }
		}

		public static void InitSingletonInstance(string hmiDir, string flashRoot, string locale, ulong transmitTimeout, IDynamicEnvironment dynamic)
		{
			m_instance	= new SharedEnvironment(hmiDir, flashRoot, locale, transmitTimeout, dynamic);
		}

		private SharedEnvironment(string hmiDir, string flashRoot, string locale, ulong transmitTimeout, IDynamicEnvironment dynamic)
		{
			HMIDir			= hmiDir;
			FlashRoot		= flashRoot;
			TransmitTimeout	= transmitTimeout;
			Dynamic			= dynamic;
			// An unknown locale name makes GetCultureInfo throw, so the current culture is used
			// instead and the fallback is logged; an empty locale uses it silently.
			if (! String.IsNullOrEmpty(locale))
			{
				try
				{
					Culture = CultureInfo.GetCultureInfo(locale);
				}
				catch
				{
					Culture = CultureInfo.CurrentCulture;
					TelteRix.WriteLine("Locale '{0}' not found! Using default ({1}).", locale, Culture.Name);
				}
			}
			else
			{
				Culture = CultureInfo.CurrentCulture;
			}
		}
	}
}
