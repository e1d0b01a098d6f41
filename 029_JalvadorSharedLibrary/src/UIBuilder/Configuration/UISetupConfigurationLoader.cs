namespace Jalvador.SharedLibrary.UIBuilder.Configuration
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Xml.Serialization;

	using BaseLib;

	/// <summary>
	/// Contains methods that provides loading of the UIBuilder setup configuration.
	/// </summary>
	public static class UISetupConfigurationLoader
	{
		/// <summary>
		/// Gets the UI setup configuration.
		/// </summary>
		/// <typeparam name="T">The <see cref="UISetupConfiguration" /> class derived type.</typeparam>
		/// <param name="assembly">The in which configuration is stored.</param>
		/// <param name="configurationFilePathNames">The resource collection including path to the configuration file.</param>
		/// <param name="fwVersion">The FW version.</param>
		/// <param name="localizer">The configuration localizer class instance.</param>
		/// <returns>The configuration instance.</returns>
		public static T GetUISetupConfiguration<T>(Assembly assembly, string[] configurationFilePathNames, double fwVersion, IConfigurationLocalizer<T> localizer)
			where T : class, IUISetupConfigurationVersionProvider
		{
			var configurations = new List<T>();

			foreach (string configurationFilePathName in configurationFilePathNames)
			{
				try
				{
					var configuration = GetUISetupConfiguration(assembly, configurationFilePathName, localizer);
					if (configuration != null)
					{
						configurations.Add(configuration);
					}
				}
				catch (Exception ex)
				{
					Logger.LogMessage(LogMessageType.Warning, ex.Message, ex, LogMessageSystemInfo.None);
				}
			}

			// Returns null when no file could be loaded; files that fail to load are logged as
			// warnings and skipped, so one bad file does not stop the rest.
			return GetUISetupConfigurationBestMatch(configurations, fwVersion);
		}

		/// <summary>
		/// Gets the UI setup configuration.
		/// </summary>
		/// <typeparam name="T">The <see cref="UISetupConfiguration" /> class derived type.</typeparam>
		/// <param name="configurationFilePathNames">The collection including path names to the configuration file.</param>
		/// <param name="fwVersion">The FW version.</param>
		/// <param name="localizer">The configuration localizer class instance.</param>
		/// <returns>The configuration instance.</returns>
		public static T GetUISetupConfiguration<T>(string[] configurationFilePathNames, double fwVersion, IConfigurationLocalizer<T> localizer)
			where T : class, IUISetupConfigurationVersionProvider
		{
			var configurations = new List<T>();

			foreach (string pathName in configurationFilePathNames)
			{
				try
				{
					var configuration = GetUISetupConfiguration<T>(File.ReadAllText(pathName), localizer);
					if (configuration != null)
					{
						configurations.Add(configuration);
					}
				}
				catch (Exception ex)
				{
					Logger.LogMessage(LogMessageType.Warning, ex.Message, ex, LogMessageSystemInfo.None);
				}
			}

			return GetUISetupConfigurationBestMatch(configurations, fwVersion);
		}

		private static T GetUISetupConfigurationBestMatch<T>(List<T> versions, double fwVersion)
			where T : class, IUISetupConfigurationVersionProvider
		{
			// The first loaded configuration is the fallback, even if its version is above the
			// firmware version.
			var foundConfiguration = versions.FirstOrDefault();
			if (foundConfiguration == null)
			{
				return null;
			}

			double diff = foundConfiguration.Version > fwVersion ? double.MaxValue : Math.Abs(foundConfiguration.Version - fwVersion);

			foreach (var version in versions)
			{
				var tempDiff = Math.Abs(version.Version - fwVersion);
				// Only versions at or below the firmware version can replace the fallback, taking
				// the closest one: for firmware 5.3 with 5.0, 5.2 and 6.0 loaded, 5.2 is picked;
				// on equal distance the earlier entry wins.
				if ((tempDiff < diff) && (version.Version <= fwVersion))
				{
					foundConfiguration = version;
					diff = tempDiff;
				}
			}

			return foundConfiguration;
		}

		/// <summary>
		/// Gets the UI setup configuration.
		/// </summary>
		/// <typeparam name="T">The <see cref="UISetupConfiguration" /> class derived type.</typeparam>
		/// <param name="assembly">The in which configuration is stored.</param>
		/// <param name="configurationFilePathName">The resource name including path to the configuration file.</param>
		/// <param name="localizer">The configuration localizer class instance.</param>
		/// <returns>The configuration instance.</returns>
		public static T GetUISetupConfiguration<T>(Assembly assembly, string configurationFilePathName, IConfigurationLocalizer<T> localizer)
			where T : class, IUISetupConfigurationVersionProvider
		{
			T configuration;
			// A missing resource name gives a null stream, which the deserializer then rejects
			// with an exception.
			using (var stream = assembly.GetManifestResourceStream(configurationFilePathName))
			{
				var xs = new XmlSerializer(typeof(T));
				configuration = xs.Deserialize(stream) as T;
			}

			// Localization runs on the deserialized object in place before it is returned.
			if (configuration != null && localizer != null)
			{
				localizer.Localize(configuration);
			}

			return configuration;
		}

		/// <summary>
		/// Gets the UI setup configuration.
		/// </summary>
		/// <typeparam name="T">The <see cref="UISetupConfiguration" /> class derived type.</typeparam>
		/// <param name="xmlConfiguration">The xml configuration content.</param>
		/// <param name="localizer">The configuration localizer class instance.</param>
		/// <returns>The configuration instance.</returns>
		public static T GetUISetupConfiguration<T>(string xmlConfiguration, IConfigurationLocalizer<T> localizer)
			where T : class, IUISetupConfigurationVersionProvider
		{
			T configuration;
			using (var stream = new StringReader(xmlConfiguration))
			{
				var xs = new XmlSerializer(typeof(T));
				configuration = xs.Deserialize(stream) as T;
			}

			if (configuration != null && localizer != null)
			{
				localizer.Localize(configuration);
			}

			return configuration;
		}
	}
}
