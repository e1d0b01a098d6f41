using System;
using System.Windows;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using System.IO.Pipes;
using System.IO;

namespace Jalvador.MotionPerfect.Simulator
{
	/// <summary>
	/// One registry entry: simulator executable path and its version string.
	/// </summary>
	public class SimulatorInstallation
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public SimulatorInstallation()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public SimulatorInstallation(string _pathToImage, string _version)
		{
			PathToImage = _pathToImage;
			Version = _version;
		}

		/// <summary>
		/// Path to the simulator image
		/// </summary>
		public string PathToImage
		{
			get;
			set;
		}

		/// <summary>
		/// MC400 version of the simulator, in 3 digit format
		/// </summary>
		public string Version
		{
			get;
			set;
		}

		/// <summary>
		/// Returns true if this installation is for more recent version of the product
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public bool IsNewerThan(SimulatorInstallation other)
		{
			// Version throws on anything other than two to four numeric parts, so "5" throws.
			// Missing parts are -1, so "2.1" counts as older than "2.1.0". Equal versions return
			// false.
			Version thisVersion = new Version(this.Version);
			Version otherVersion = new Version(other.Version);
			if (thisVersion.Major > otherVersion.Major)
			{
				return true;
			}
			else if (thisVersion.Major < otherVersion.Major)
			{
				return false;
			}

			if (thisVersion.Minor > otherVersion.Minor)
			{
				return true;
			}
			if (thisVersion.Minor < otherVersion.Minor)
			{
				return false;
			}

			if (thisVersion.Build > otherVersion.Build)
			{
				return true;
			}
			if (thisVersion.Build < otherVersion.Build)
			{
				return false;
			}

			if (thisVersion.Revision > otherVersion.Revision)
			{
				return true;
			}

			return false;
		}
	}
}
