/*
 * Holds settings for a connection to an external device gateway: a gateway type id and a
 * configuration string, plus the user description kept by the base class. CreateFrom reads them
 * from a string dictionary, and ToDictionary writes them back under the same enum-name keys. This
 * kind of setting cannot create a communications port and allows a single connection attempt.
 * Equality and hashing ignore the description.
 */
namespace Jalvador.MotionPerfect
{
	using System;
	using System.Collections.Generic;
	using Jalvador.CommunicationsLibrary;
	using Jalvador.MotionPerfect.LocalResources;
	using Jalvador.RemoteDeviceLib.Models;

	public class ConnectionSettingsExternal : ConnectionSettings
	{
		/// <summary>
		/// Each member's ToString() is the dictionary key, so renaming one changes the stored key
		/// and stops saved dictionaries from loading.
		/// </summary>
		protected enum Keys
		{
			GatewayType,
			Configuration,
		}

		public ConnectionSettingsExternal() => LoadDefaults();

		public void LoadDefaults()
		{
			// The default type is the id RemoteDeviceGatewayManager returns for FactoryPCEcat.
			Type = RemoteDeviceGatewayManager.GetFactoryId(RemoteDeviceGatewayManager.FactoryPCEcat);
			Configuration = string.Empty;
		}

		public string Type { get; set; }
		public string Configuration { get; set; }

		public static ConnectionSettingsExternal CreateFrom(Dictionary<string, string> src)
		{
			// A missing description is allowed and becomes empty, while a missing type or
			// configuration throws ApplicationException naming that key.
			if (!src.TryGetValue(_keyUserDescription, out string userDescription))
			{
				userDescription = string.Empty;
			}

			if (!src.TryGetValue(Keys.GatewayType.ToString(), out string strType))
			{
				throw new ApplicationException(string.Format(StringTable.ErrSettingXMissing, Keys.GatewayType));
			}

			if (!src.TryGetValue(Keys.Configuration.ToString(), out string strConfiguration))
			{
				throw new ApplicationException(string.Format(StringTable.ErrSettingXMissing, Keys.Configuration));
			}

			return CreateFromParams(strType, strConfiguration, userDescription);
		}

		public static ConnectionSettingsExternal CreateFromParams(string strType, string strConfiguration, string strUserDescription)
		{
			return new ConnectionSettingsExternal
			{
				Type = strType,
				Configuration = strConfiguration,
				UserDescription = strUserDescription,
			};
		}

		#region ConnectionSetting Methods

		public override bool CanCreateCommsPort => false;

		/// <summary>
		/// Callers should check CanCreateCommsPort first, since this always throws.
		/// </summary>
		public override void CreateCommsPort(CommunicationsPort comm, ICommunicationsContext context)
		{
			throw new NotSupportedException("Can't create controller communication port with settings for external device connection.");
		}

		public override void PrepareCommsPort()
		{
		}

		public override Dictionary<string, string> ToDictionary()
		{
			var dictionary = base.ToDictionary();
			// Add throws ArgumentException if the base dictionary already holds a key with either
			// name.
			dictionary.Add(Keys.GatewayType.ToString(), Type);
			dictionary.Add(Keys.Configuration.ToString(), Configuration);
			return dictionary;
		}

		public override string Description => StringTable.StrExternalConnection;

		public override string DescriptionNoType => StringTable.StrExternalConnection;

		public override ConnectionType ConnectionType => ConnectionType.External;

		/// <summary>
		/// The setter discards the value, so the limit stays at 1.
		/// </summary>
		public override uint MaxConnectionAttempts { get => 1; set { } }

		#endregion

		#region Equality

		public override bool Equals(object obj)
		{
			if (obj is not ConnectionSettingsExternal param)
			{
				return false;
			}

			return (Type == param.Type) &&
				   (Configuration == param.Configuration);
		}

		/// <summary>
		/// Returns a hash built from Type and Configuration, so two equal instances have matching
		/// hash codes.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				// unchecked lets the multiply wrap on overflow instead of throwing, and a null
				// property contributes 0.
				return ((Type?.GetHashCode() ?? 0) * 397) ^ (Configuration?.GetHashCode() ?? 0);
			}
		}
		#endregion
	}
}
