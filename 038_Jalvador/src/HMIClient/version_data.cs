/*
 * Defines the UniplayVersionData XML document for XmlSerializer. Each public field maps to a child
 * element of the given name, with platform, Windows version and canvas size as integers, and the
 * version strings, signature and id as text.
 */
#region using

using System;
using System.Xml.Serialization;
using System.Xml;

#endregion

namespace Jalvador.HMIClient
{
	[XmlRoot("UniplayVersionData")]
	public class version_data
	{
		[XmlElement("platform")]
		public Int32 platform;

		[XmlElement("windows_version")]
		public Int32 windows_version;

		[XmlElement("canvas_size")]
		public Int32 canvas_size;

		[XmlElement("engine_version")]
		public string engine_version;

		[XmlElement("tecp_version")]
		public string tecp_version;

		[XmlElement("ecd_version")]
		public string ecd_version;

		[XmlElement("executable_version")]
		public string executable_version;

		[XmlElement("signature")]
		public string signature;

		[XmlElement("id")]
		public string id;

	} // end of public class version data

} // end of namespace Jalvador.HMIClient
