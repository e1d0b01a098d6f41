using System;
using System.Text;

namespace Jalvador.DrivesLib.Models.Parameters.Export
{
    /// <summary>
    /// Keys written to exported files; files made earlier can only be read back while these strings
    /// stay the same.
    /// </summary>
    public static class ModuleExportKeys
	{
		/// <summary>
		/// Key for the description entry.
		/// </summary>
		public const string DescriptionKey  = "Description";
		/// <summary>
		/// Key for the section with the drive parameters.
		/// </summary>
		public const string DriveParametersKey = "DriveParameters";
		public const string DriveKey = "Drive";
		public const string NameKey = "Name";
		/// <summary>
		/// Series and product identification keys used to match a file to a drive.
		/// </summary>
		public const string SeriesKey = "Series";
		public const string VendorIdKey = "VendorId";
		public const string ProductIdKey = "ProductId";
		/// <summary>
		/// Firmware and FPGA version keys.
		/// </summary>
		public const string FirmwareKey = "Firmware";
		/// <summary>
		/// Key for the FPGA version.
		/// </summary>
		public const string FPGAVersion = "FPGA";
		
		/// <summary>
		/// Module, module id and module list keys.
		/// </summary>
		public const string ModuleKey = "Module";
		public const string ModuleIdKey = "ModuleId";
		public const string ModulesKey = "Modules";
		/// <summary>
		/// Key for the parameter section.
		/// </summary>
		public const string ParametersKey = "Parameters";
        /// <summary>
        /// Key for the encoder list; each encoder is told apart by its Index entry.
        /// </summary>
        public const string EncodersKey = "Encoders";
        public const string EncoderKey = "Encoder";
        public const string EncoderIndexKey = "Index";
        /// <summary>
        /// Extensions are given without a leading dot.
        /// </summary>
        public static class FileExtensions
		{
			/// <summary>
			/// Extension for Basic files.
			/// </summary>
			public const string Basic = "bas";
			/// <summary>
			/// Extension for drive parameter files.
			/// </summary>
			public const string MPDriveParameters = "mpdp";
			/// <summary>
			/// Extension for drive configuration files; this one uses mixed case.
			/// </summary>
			public const string MPDriveConfiguration = "mpdConfig";
		}
		/// <summary>
		/// Key for a stored value.
		/// </summary>
		public const string ValueKey  = "Value";
		/// <summary>
		/// Key for the units of a value.
		/// </summary>
		public const string UnitsKey = "Units";
		/// <summary>
		/// Servo and motor model keys.
		/// </summary>
		public const string ServoModelKey = "ServoModel";
		public const string MotorModelKey = "MotorModel";	
		/// <summary>
		/// Key for one exported parameter.
		/// </summary>
		public const string ParameterExportKey = "Parameter";
		/// <summary>
		/// Key for the identifier.
		/// </summary>
		public const string IdKey = "Id";

		/// <summary>
		/// These are left as they are in 3.x version of importing and exporting system. Not sure why the COE is been used like this
		/// and what functions/modules uses the keys, so better leave it as it is for compatibility.
		/// </summary>
		internal static class COE
		{
			/// <summary>
			/// Axis, slot and address keys for COE entries.
			/// </summary>
			public const string Axes = "naxis";
			public const string Slot = "nslot";
			public const string Address = "naddress";
			/// <summary>
			/// Index, sub-index, type and value keys of a COE object.
			/// </summary>
			public const string Index = "coe_index";
			public const string SubIndex = "coe_sub_index";
			public const string Type = "coe_type";
			public const string Value = "coe_value";
			/// <summary>
			/// Marks entries whose import needs a drive reset.
			/// </summary>
			public const string NeedReset = "need_reset";
		}

	}
}
