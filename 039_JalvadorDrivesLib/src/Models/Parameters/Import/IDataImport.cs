/*
 * Reads imported data as nested sections by key, single values, or all pairs.
 */
using System.Collections.Generic;

namespace Jalvador.DrivesLib.Models.Parameters.Import
{
	public interface IDataImport 
	{
		IEnumerable<IDataImport> GetImporData(string key);
		string GetValue(string key);
		IDictionary<string, string> GetValues();
	}
}
