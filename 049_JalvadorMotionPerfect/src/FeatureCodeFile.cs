using System;
using System.Collections.Generic;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
	// This class provides utility methods used for import/export of feature codes
	// between multiple users.  Instances of this class are backed by INI files.
	// INI files are organised by a single section for each controller, named by
	// the controller security code, with "F#" key-value pairs within each section.
	// Each section within the INI file is treated as a Dictionary<feature_id, feature_code>,
	// where feature_id is "F" followed by the feature number.
	internal class FeatureCodeFile
	{
		#region Public Interface

		public FeatureCodeFile()
		{
		}

		public void Clear()
		{
			_file.Sections.Clear();
		}

		public void Read(string fileName)
		{
			_file.Read(fileName, false);
		}

		public void Write ( string fileName )
		{
			_file.Write ( fileName );
		}

		public void SetFeatureCode(string controllerSecurityCode, int featureNumber, string featureCode)
		{
			if (null == controllerSecurityCode)
				throw new ArgumentNullException("controllerSecurityCode");
			if (null == featureCode)
				throw new ArgumentNullException("featureCode");

			Dictionary<string, string> result;
			if (!_file.Sections.TryGetValue(controllerSecurityCode, out result))
			{
				result = new Dictionary<string, string>();
				// A controller's section is created when its first code is set.
				_file.Sections[controllerSecurityCode] = result;
			}
			result[GetFeatureID(featureNumber)] = featureCode;
		}

		public void ResetFeatureCode(string controllerSecurityCode, int featureNumber)
		{
			if (null == controllerSecurityCode)
				throw new ArgumentNullException("controllerSecurityCode");
			Dictionary<string, string> result;
			if (!_file.Sections.TryGetValue(controllerSecurityCode, out result))
			{
				return;
			}
			// Removing the last feature leaves an empty section for that controller.
			result.Remove(GetFeatureID(featureNumber));
		}

		public string GetFeatureCode(string controllerSecurityCode, int featureNumber)
		{
			if (null == controllerSecurityCode)
				throw new ArgumentNullException("controllerSecurityCode");
			Dictionary<string, string> result;
			if (!_file.Sections.TryGetValue(controllerSecurityCode, out result))
			{
				// Null means either that the controller has no section or that the feature has no
				// code.
				return null;
			}
			string value = null;
			result.TryGetValue ( GetFeatureID(featureNumber), out value );
			return value;
		}

		public void ImportFile(string fileName)
		{
			// The other file is read fully into a separate instance first, so a read failure
			// happens before this file is changed.
			FeatureCodeFile fileImportFrom = new FeatureCodeFile();
			fileImportFrom.Read(fileName);
			foreach (var importFrom in fileImportFrom._file.Sections)
			{
				Dictionary<string,string> result = null;
				if (_file.Sections.TryGetValue(importFrom.Key, out result))
				{
					foreach (var kv in importFrom.Value)
					{
						// An imported code replaces an existing code for the same feature.
						// Features found only in this file are kept.
						result[kv.Key] = kv.Value;
					}
				}
				else
				{
					// The dictionary from the temporary instance is stored as it is. This is fine
					// because that instance is discarded.
					_file.Sections[importFrom.Key] = importFrom.Value;
				}
				
			}
		}

		#endregion Public Interface

		#region Implementation

		private static string GetFeatureID(int featureNumber)
		{
			// For example, feature 3 gives the key "F3".
			return String.Format("F{0}", featureNumber);
		}

		#endregion Implementation

		#region Member Data

		// Each section lists the feature codes associated with each controller -
		// each controller has its unique security key.
		private INIFile _file = new INIFile();

		#endregion Member Data
	}
}
