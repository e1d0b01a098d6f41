/*
 * Text lookup for a drive: group names by number, drive-value names and descriptions, and their
 * resource managers.
 */
using System.Collections.Generic;
using System.Resources;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.DrivesLib.Models
{
	public interface IDriveResources
	{
		string GroupName(int group);
		string LoadDriveValueName(DriveValue driveValue);
		anyDescription_t LoadDriveValueDescription(DriveValue driveValue);
		IEnumerable<ResourceManager> Resources { get;}
	}
}
