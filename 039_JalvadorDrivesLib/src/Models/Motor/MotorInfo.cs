/*
 * Describes one motor by part number, type and property map, and picks an image for it from the
 * Images\Hardware\Motors folder beside the main assembly. The image is the file whose name scores
 * highest against the part number. When no file scores above zero, the shared default image is
 * used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.Motor
{
	public class MotorInfo
	{
		public string PartNumber { get; }
		public string MotorType { get; }
		public Dictionary<string, string> Properties { get; }
		public Uri Image { get; }
		/// <summary>
		/// Default image when no motor is present or doesn't have an image asocieted
		/// </summary>
		public static Uri DefaultImageUri { get; }

		static MotorInfo()
		{
			// Found once by matching the name "Default" against the same folder; null when the
			// folder is missing or no file scores above zero.
			DefaultImageUri = MakeMotorImageUri("Default");
		}

		private static string MakeMotorImagePath(string partNumber)
		{
			var imagesFolder = Path.Combine(AppFolders.s_MainAssemblyFolder, @"Images\Hardware\Motors");
			string best = null;
			if (Directory.Exists(imagesFolder))
			{
				var maxWeight = 0.0;
				foreach (var file in Directory.GetFiles(imagesFolder))
				{
					var fileName = Path.GetFileNameWithoutExtension(file);
					var weight = WeightedStringMatch.Match(partNumber, fileName, false);
					// Strictly greater, so a zero score never wins, and on a tie the first file
					// listed is kept.
					if (weight > maxWeight)
					{
						best = file;
						maxWeight = weight;
					}
				}
			}
			if (best != null)
			{
				return best;
			}
			return string.Empty;
		}

		private static Uri MakeMotorImageUri(string partNumber)
		{
			var path = MakeMotorImagePath(partNumber);
			if (!string.IsNullOrWhiteSpace(path))
			{
				return new Uri(path);
			}
			else return null;
		}

		public MotorInfo(Dictionary<string, string> properties, string motorPartNumber, string motorType)
		{
			PartNumber = motorPartNumber;
			Properties = properties;
			MotorType = motorType;
			var path = MakeMotorImagePath(motorPartNumber);
			if (File.Exists(path))
				Image = new Uri(path);
			else
				Image = DefaultImageUri;
		}
	}
}
