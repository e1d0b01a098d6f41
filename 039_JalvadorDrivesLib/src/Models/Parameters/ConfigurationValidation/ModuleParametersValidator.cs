/*
 * Checks a module's parameters against the connected drive and records one CSV row per parameter
 * through ParametersValidationLogger. ValidateParameters runs the work on a cancelable thread. It
 * first exports the whole drive to a temporary XML backup, then restores the module's defaults.
 * For each top-level parameter it compares the value with its default and probes the drive by
 * writing the declared minimum and maximum and the values just beyond them. A finally block
 * imports the backup into the drive even after cancellation, and SaveValidationResultToFile writes
 * the collected rows afterwards.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models.Parameters.Export;
using Jalvador.DrivesLib.Models.Parameters.Export.XML;
using Jalvador.DrivesLib.Models.Parameters.Import;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.DrivesLib.Models.Parameters.ConfigurationValidation
{
	/// <summary>
	/// loops for each module parameter to:
	/// 1. check that have the same default value that the drive they were downloaded from
	/// 2. using a company logic computes and set the allowable minimum and maximum values. writes to the drive and checks that the value is written
	/// 3. reset the value to module default and validate this value can also be written to the drive (and the one before and after as we use min or max -1/+1 respectives)
	/// </summary>
	class ModuleParametersValidator
	{
		/// <summary>
		/// column index for parameter no.
		/// </summary>
		private const byte PN_IDX = 1;
		/// <summary>
		/// column index for default value that was download from the drive
		/// </summary>
		private const byte DEFAULT_CONFIGURATION_VALUE_IDX = 2;
		/// <summary>
		/// column index for valu of the default paramter obtained from the connected drive
		/// </summary>
		private const byte DEFAULT_DRIVE_VALUE_IDX = 3;
		/// <summary>
		/// column index for the minimum value received from the drive can be written without error
		/// </summary>
		private const byte MIN_VALUE_IDX = 4;
		/// <summary>
		/// column index for the maximum value received from the drive can be written without error
		/// </summary>
		private const byte MAX_VALUE_IDX = 5;
		/// <summary>
		/// column index for error encountered when trying to write the minumum and maximum values
		/// </summary>
		private const byte WRITE_VALUE_ERROR_IDX = 6;
		private readonly Module _module;
		private readonly ParametersValidationLogger _logger;
		/// <summary>
		/// Column definitions handed to the logger; each row is written in OrderId order.
		/// </summary>
		private readonly ParametersValidationLogger.LogItemInfo[] logColumns;

		/// <summary>
		/// Numeric types whose raw value can be stepped by one. GetNextValue and GetPrevValue
		/// return an empty string for any other type, so no neighbour value is built for it.
		/// </summary>
		private System.Collections.Generic.List<SharedLibrary.XSD.paramDataType_t> _types = new System.Collections.Generic.List<SharedLibrary.XSD.paramDataType_t>()
		{
			SharedLibrary.XSD.paramDataType_t.D_INT,
			SharedLibrary.XSD.paramDataType_t.W_INT,
			SharedLibrary.XSD.paramDataType_t.B_INT,
			SharedLibrary.XSD.paramDataType_t.D_FXP,
			SharedLibrary.XSD.paramDataType_t.W_FXP,
			SharedLibrary.XSD.paramDataType_t.B_FXP,
			SharedLibrary.XSD.paramDataType_t.UD_FXP,
			SharedLibrary.XSD.paramDataType_t.UW_FXP,
			SharedLibrary.XSD.paramDataType_t.UB_FXP,
			SharedLibrary.XSD.paramDataType_t.D_INCREMENT,
			SharedLibrary.XSD.paramDataType_t.W_INCREMENT,
			SharedLibrary.XSD.paramDataType_t.B_INCREMENT,
			SharedLibrary.XSD.paramDataType_t.D_INCREMENT,
			SharedLibrary.XSD.paramDataType_t.UD_INCREMENT,
			SharedLibrary.XSD.paramDataType_t.UW_INCREMENT,
			SharedLibrary.XSD.paramDataType_t.UB_INCREMENT,
			SharedLibrary.XSD.paramDataType_t.D_TIME,
			SharedLibrary.XSD.paramDataType_t.W_TIME,
			SharedLibrary.XSD.paramDataType_t.B_TIME,
			SharedLibrary.XSD.paramDataType_t.UD_TIME,
			SharedLibrary.XSD.paramDataType_t.UW_TIME,
			SharedLibrary.XSD.paramDataType_t.UB_TIME,
			SharedLibrary.XSD.paramDataType_t.UD_HEX,
			SharedLibrary.XSD.paramDataType_t.UW_HEX,
			SharedLibrary.XSD.paramDataType_t.UB_HEX
		};

		/// <summary>
		/// Signed types whose previous value may go below zero; for the others, stepping 0 down
		/// gives an empty string instead of -1.
		/// </summary>
		private System.Collections.Generic.List<SharedLibrary.XSD.paramDataType_t> _typesCanBeNegative = new System.Collections.Generic.List<SharedLibrary.XSD.paramDataType_t>()
		{
			SharedLibrary.XSD.paramDataType_t.D_INT,
			SharedLibrary.XSD.paramDataType_t.W_INT,
			SharedLibrary.XSD.paramDataType_t.B_INT,
			SharedLibrary.XSD.paramDataType_t.D_FXP,
			SharedLibrary.XSD.paramDataType_t.W_FXP,
			SharedLibrary.XSD.paramDataType_t.B_FXP,
			SharedLibrary.XSD.paramDataType_t.D_INCREMENT,
			SharedLibrary.XSD.paramDataType_t.W_INCREMENT,
			SharedLibrary.XSD.paramDataType_t.B_INCREMENT,
			SharedLibrary.XSD.paramDataType_t.D_INCREMENT,
			SharedLibrary.XSD.paramDataType_t.D_TIME,
			SharedLibrary.XSD.paramDataType_t.W_TIME,
			SharedLibrary.XSD.paramDataType_t.B_TIME
		};

		/// <summary>
		/// The log has one column per index above, headed in that order.
		/// </summary>
		internal ModuleParametersValidator(Module module)
		{
			_module = module;
			logColumns = new[]
			{
				new ParametersValidationLogger.LogItemInfo { OrderId = PN_IDX, Header = Localizable.StrParameter },
				new ParametersValidationLogger.LogItemInfo { OrderId = DEFAULT_CONFIGURATION_VALUE_IDX, Header = Localizable.StrConfigurationDefaultValue },
				new ParametersValidationLogger.LogItemInfo { OrderId = DEFAULT_DRIVE_VALUE_IDX, Header = Localizable.StrDriveDefaultValue },
				new ParametersValidationLogger.LogItemInfo { OrderId = MIN_VALUE_IDX, Header = Localizable.StrMinimumValueIsRight },
				new ParametersValidationLogger.LogItemInfo { OrderId = MAX_VALUE_IDX, Header = Localizable.StrMaximumValueIsRight },
				new ParametersValidationLogger.LogItemInfo { OrderId = WRITE_VALUE_ERROR_IDX, Header = Localizable.StrErrorWriteValue },
			};
			// One logger per validator, so rows from every ValidateParameters run on this instance
			// gather in the same log.
			_logger = new ParametersValidationLogger(module, logColumns);
		}

		internal void SaveValidationResultToFile(string filePathName)
		{
			// Writes the header row and every committed row as CSV; a row is committed only when
			// its logger is disposed.
			_logger.SaveLogTo(filePathName);
		}
		/// <summary>
		/// run the validation with a busy message
		/// </summary>
		internal void ValidateParameters()
		{
			// Without a parameters component nothing runs and nothing is logged.
			var mParams = _module.GetComponent<Component_Parameters>();
 			if (mParams != null)
 			{
				CancelableOperation.ExecuteInThread(oc =>
				{
					// Shows a determinate bar; the inner method moves it from 0 through 5 and
					// 10–95 to 100.
					CancelableOperation.Progress.IsIndeterminate = false;
					CancelableOperation.Progress.Percentage = 0;
					CancelableOperation.Progress.IsVisible = true;
					ValidateParameters(mParams.Parameters, oc);
				}, new SimpleCommunicationsContext(), 500
				);
			}
		}

		private void ValidateParameters(System.Collections.Generic.IEnumerable<Parameter> parameters, CommunicationsLibrary.ICommunicationsContext oc)
		{
			CancelableOperation.Progress.LogMessage(Localizable.StrValidateParametersConfiguration_);
			// The backup is taken before anything is written, because the reset and the probing
			// writes below change drive values.
			var backup = BackupValues(oc);
			CancelableOperation.Progress.IsVisible = true;

			// An empty path means the export or the file write threw. The failure becomes a single
			// log row, and the drive is left untouched.
			if (string.IsNullOrWhiteSpace(backup))
			{
				using (var elog = _logger.CreateParameterValidationLogger())
				{
					elog.AddToLog(PN_IDX, Localizable.StrBackupFailure);
					elog.AddToLog(WRITE_VALUE_ERROR_IDX, Localizable.StrSystemCan_tCreateParametersBackup_);
				}
				CancelableOperation.Progress.Percentage = 100;
				return;
			}
			CancelableOperation.Progress.Percentage = 5;
			CancelableOperation.Progress.LogMessage(Localizable.StrResetParametersToDefaultValues_);
			// False when the module can't restore its parameters. Default comparisons are then
			// skipped, since the drive values would not be defaults.
			var checkDefault = ResetDriveToDefault();
			CancelableOperation.Progress.IsVisible = true;
			CancelableOperation.Progress.Percentage = 5;
			try
			{
				CancelableOperation.Progress.LogMessage(Localizable.StrValidatingParameters);
				CancelableOperation.Progress.IsVisible = true;
				// Counts every listed parameter, including those with a parent that are skipped
				// below, so the bar advances for them too.
				double numberOfParameters = parameters.Count();
				double nop = 0;
				foreach (var p in parameters)
				{
					// Parameters with a parent are written through their parent in
					// ValidateParameterWithChildren, so they aren't handled on their own.
					if (!p.HasParent)
					{
						ValidateParameter(p, checkDefault, oc);
					}
					nop++;
					// Maps progress onto 10–95: with 40 parameters, after the 10th the bar shows
					// 10 + 10/40 × 85 = 31.25. With zero parameters the loop body never runs.
					CancelableOperation.Progress.Percentage = 10 + nop / numberOfParameters * 85;
					// Cancellation is checked only between parameters, so the current parameter's
					// writes are not interrupted here; returning still runs the finally restore.
					if (oc.Cancel)
					{
						CancelableOperation.Progress.LogMessage(Localizable.StrTheOperationWasCancelledByTheUser_);
						return;
					}
				}
			}
			catch (OperationCanceledException)
			{
				// Cancellation raised from inside a write also ends the loop quietly, and the
				// finally block still restores the backup.
				return;
			}
			catch(CancelableOperationException)
			{
				return;
			}
			finally
			{
				CancelableOperation.Progress.LogMessage(Localizable.StrRestoreParametersValues_);
				// The temporary backup is deleted only when RestoreValues reports that it was
				// either applied or copied to the user's documents folder.
				if (RestoreValues(backup))
					System.IO.File.Delete(backup);
				CancelableOperation.Progress.Percentage = 100;
			}
		}

		private void ValidateParameter(Parameter parameter, bool checkDefault, CommunicationsLibrary.ICommunicationsContext oc)
		{
			// Disposing this logger commits the row. Child rows opened and disposed inside wait in
			// the logger's queue behind it, so they appear after the parent's row.
			using (var prmLogger = _logger.CreateParameterValidationLogger())
			{
				prmLogger.AddToLog(PN_IDX, parameter.DisplayNO);
				if (checkDefault)
				{
					// After the reset, DisplayValue holds the drive's default, so a mismatch with
					// the configured default is logged in both columns.
					if (!CompareDisplayValues(parameter.Value.DisplayValue, parameter.Value.DisplayDefaultValue))
					{
						prmLogger.AddToLog(DEFAULT_CONFIGURATION_VALUE_IDX, parameter.Value.DisplayDefaultValue);
						prmLogger.AddToLog(DEFAULT_DRIVE_VALUE_IDX, parameter.Value.DisplayValue);// parameter is reset to factory default before
					}
				}

				if (parameter.HasChildren)
				{
					ValidateParameterWithChildren(parameter, prmLogger, oc);
				}
				else
				{
					ValidateParameterWithoutChildern(parameter, prmLogger, oc);
				}
			}
		}

		/// <summary>
		/// Strings that are equal, including both null, match. Otherwise leading zeros, and trailing
		/// zeros after a decimal point, are ignored, so "1.50" matches "1.5" and "007" matches "7". Null or blank values on only
		/// one side never match.
		/// </summary>
		private bool CompareDisplayValues(string value1, string value2)
		{
			var res = value1 == value2;
			if (!res && !string.IsNullOrWhiteSpace(value1) && !string.IsNullOrWhiteSpace(value2))
			{
				res= TrimZeros(value1) == TrimZeros(value2);
			}
			return res;
		}

		private static string TrimZeros(string value)
		{
			// Example: "007.250" becomes "7.25"; a value without a point keeps its trailing zeros,
			// so "10" stays "10".
			value = value.TrimStart('0');
			return value.Contains(".") ? value.TrimEnd('0') : value;
		}

		private void ValidateParameterWithChildren(Parameter parameter, ParametersValidationLogger.ValidationLogger parrentLogger, CommunicationsLibrary.ICommunicationsContext oc)
		{
			// Each child gets its own row, but every write goes through the parent, which carries
			// the child's new display value.
			var children = parameter.Children;
			foreach (var child in children)
			{
				using (var prmLogger = _logger.CreateParameterValidationLogger())
				{
					prmLogger.AddToLog(PN_IDX, child.DisplayNO);
					var minMax = GetMinMaxValue(child);
					var min = minMax.Item1;
					var max = minMax.Item2;
					if (!string.IsNullOrEmpty(min))
					{
						child.Value.DisplayValue = min;
						//as the validation is per module we must write the parameter with the parent information (node) among others (see CreateOperation in origianl DriveDataLink)
						var res = WriteParameter(parameter, prmLogger, oc);
						if (res)
						{
							// The probe below the minimum is written without logging errors. Its
							// rejection is the expected result, and only acceptance is reported,
							// meaning the declared minimum is not the drive's real limit.
							var prevValue = GetPrevValue(child, min);
							child.Value.DisplayValue = prevValue;
							res = WriteParameter(parameter, prmLogger,  oc, false);
							if (res)
							{
								prmLogger.AddToLog(MIN_VALUE_IDX, string.Format(Localizable.StrMinimumValueIs_0_ButValue_1_IsValid, min, prevValue));
							}
						}
					}
					if (!string.IsNullOrWhiteSpace(max))
					{
						child.Value.DisplayValue = max;
						var res = WriteParameter(parameter, prmLogger, oc);
						if (res)
						{
							// Same probe above the maximum: only acceptance of the next value is
							// logged.
							var nextValue = GetNextValue(child, max);
							child.Value.DisplayValue = nextValue;
							res = WriteParameter(parameter,prmLogger, oc, false);
							if (res)
							{
								prmLogger.AddToLog(MAX_VALUE_IDX, string.Format(Localizable.StrMaximumValueIs_0_ButValue_1_IsValid, max, nextValue));
							}
						}
					}
				}
			}
		}
		private void ValidateParameterWithoutChildern(Parameter parameter, ParametersValidationLogger.ValidationLogger prmLogger, CommunicationsLibrary.ICommunicationsContext oc)
		{
			// When the value info gives no limits, both strings are empty and nothing is written.
			var minMax = GetMinMaxValue(parameter);
			var minValue = minMax.Item1;
			var maxValue = minMax.Item2;
			var res = true;
			if (!string.IsNullOrEmpty(minValue))
			{
				//try write min
				parameter.Value.DisplayValue = minValue;
				// A failed write here is logged in the error column and leaves res false, which
				// also skips the maximum check.
				res = WriteParameter(parameter, prmLogger, oc);
				if (res)
				{
					var prevValue = GetPrevValue(parameter, minValue);
					res = WriteParameter(parameter, prevValue, prmLogger, oc, false);
					if (res)
					{
						prmLogger.AddToLog(MIN_VALUE_IDX, string.Format(Localizable.StrMinimumValueIs_0_ButValue_1_IsValid, minValue, prevValue));
					}
					else
					{
						// A rejected value below the minimum confirms the limit, so res is set
						// back to true and the maximum check still runs.
						res = true;
					}
				}
			}
			if (res && !string.IsNullOrWhiteSpace(maxValue))
			{
				//try write max
				parameter.Value.DisplayValue = maxValue;
				res = WriteParameter(parameter, prmLogger, oc);
				if (res)
				{
					var nextValue = GetNextValue(parameter, maxValue);
					res = WriteParameter(parameter, nextValue, prmLogger, oc, false);
					if (res)
					{
						prmLogger.AddToLog(MAX_VALUE_IDX, string.Format(Localizable.StrMaximumValueIs_0_ButValue_1_IsValid, maxValue, nextValue));
					}
					else
					{
						// As for the minimum, rejection of the value past the maximum is the
						// expected outcome.
						res = true;
					}
				}
			}
		}

		private string GetNextValue(Parameter parameter, string value)
		{
			var type = parameter.Value.Info.dataType;
			// The display value is turned back into its raw form before stepping, so the step is
			// one raw unit. For example, if ParseValue gives "100", the result is
			// FormatValue("101").
			if (_types.Contains(type) && Int64.TryParse(parameter.Value.Formatter.ParseValue(value), out long number))
			{
				number += 1;
				return parameter.Value.Formatter.FormatValue(number.ToString(CultureInfo.InvariantCulture));
			}
			return string.Empty;
		}

		private string GetPrevValue(Parameter parameter, string value)
		{
			var type = parameter.Value.Info.dataType;
			if (_types.Contains(type) && Int64.TryParse(parameter.Value.Formatter.ParseValue(value), out long number))
			{
				number -= 1;
				// Example: an unsigned type with raw minimum 0 steps to -1, which is not allowed,
				// so an empty string is returned.
				if (number >= 0 || _typesCanBeNegative.Contains(type))
				{
					return parameter.Value.Formatter.FormatValue(number.ToString(CultureInfo.InvariantCulture));
				}
			}
			return string.Empty;
		}

		private Tuple<string, string> GetMinMaxValue(Parameter parameter)
		{
			var minValue = string.Empty;
			var maxValue = string.Empty;
			// Min and max come from the value info as strings and are formatted for display; any
			// other info kind gives two empty strings.
			var valueInfo = parameter.Value.Info.Item as valueInfo_i;
			if (valueInfo != null)
			{
				minValue = parameter.Value.Formatter.FormatValue(valueInfo.minAsString);
				maxValue = parameter.Value.Formatter.FormatValue(valueInfo.maxAsString);
			}
			return new Tuple<string, string>(minValue, maxValue);
		}

		private bool WriteParameter(Parameter parameter, string value, ParametersValidationLogger.ValidationLogger prmLogger, CommunicationsLibrary.ICommunicationsContext oc, bool writeError = true)
		{
			try
			{
				// This overload sets the display value itself; the other overload writes whatever
				// value the caller already set.
				parameter.Value.DisplayValue = value;
				_module.Drive.DataLink.WriteObjectValue(parameter, oc);
				return true;
			}
			catch(Exception e)
			{
				// Any exception counts as a failed write; its message goes to the error column
				// only when writeError is true.
				if (writeError)
					prmLogger.AddToLog(WRITE_VALUE_ERROR_IDX, e.Message);
			}
			return false;
		}

		private bool WriteParameter(DriveValue value, ParametersValidationLogger.ValidationLogger prmLogger, CommunicationsLibrary.ICommunicationsContext oc, bool writeError = true)
		{
			try
			{
				_module.Drive.DataLink.WriteObjectValue(value, oc);
				return true;
			}
			catch (Exception e)
			{
				if (writeError)
					prmLogger.AddToLog(WRITE_VALUE_ERROR_IDX, e.Message);
			}
			return false;
		}

		private bool ResetDriveToDefault()
		{
			var cparams = _module.GetComponent<Component_Parameters>();
			// True only when the restore was invoked; RestoreParameters is called with null.
			if(cparams!=null && cparams.CanRestoreParameters)
			{
				cparams.RestoreParameters(null);
				return true;
			}
			return false;
		}

		private string BackupValues(CommunicationsLibrary.ICommunicationsContext oc)
		{
			try
			{
				// A random name in the temp folder, so each run writes its own backup file.
				var filename = Path.GetRandomFileName();
				var filePathName = Path.Combine(Path.GetTempPath(), filename + ".xml");
				var exporter = XMLExportBuilder.BuildExporter(Localizable.StrValidateParameters);
				var exportModel = new DriveExportModel(_module.Drive, null, oc);
				exporter.Export(exportModel, null, oc);
				var r = exporter.GetExportedData();
				File.WriteAllText(filePathName, r);
				return filePathName;
			}
			catch (Exception)
			{
			}
			// Any failure above yields an empty string, which ValidateParameters treats as a
			// failed backup.
			return string.Empty;
		}

		private bool RestoreValues(string filePathName)
		{
			bool canDeleteTempFile = false;
			try
			{
				// The import runs in its own cancelable operation. The flag is set only after
				// Apply completes.
				CancelableOperation.ExecuteInThread(oc =>
				{
					var import = new ModuleImport((Module)_module.Drive, oc);
					var i = new XMLDataImport(File.ReadAllText(filePathName));
					import.Import(i);
					import.Apply();
					canDeleteTempFile = true;
				}, new SimpleCommunicationsContext(), 500
				);
			}
			catch(Exception e)
			{
				// When the restore fails, the backup is copied to the user's documents folder. The
				// copy is named from the drive name, with '.' and ':' replaced by '_', plus a
				// timestamp.
				var backupRemainsCopyId = "Parameters_"+_module.Drive.DriveData.Name.Replace('.','_').Replace(':','_')+DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss")+".xml";
				var backupRemainsCopy = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), backupRemainsCopyId);
				try
				{
					File.Copy(filePathName, backupRemainsCopy);
					// A successful copy also lets the caller delete the temp file, since a copy
					// remains.
					canDeleteTempFile = true;
				}
				catch (Exception)
				{
				}
				// The message shows the copy's path even when the copy failed.
				MPMessageBox.Show(MPMessageBox.Outlook.Error, 
					SharedLibrary.MPSingletons.MainWindow as System.Windows.Window,
					Localizable.StrRestoreValuesFailure_BackupFile_+backupRemainsCopy,
					e.Message,
					true);
			}
			return canDeleteTempFile;//keep the file so the client can open it
		}
	}
}
