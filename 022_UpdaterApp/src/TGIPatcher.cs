using System;
using System.IO;
using System.Xml;
using Jalvador.HMI.Support;

namespace UpdaterApp
{
	/// <summary>
	/// Applies the TGI patch of the payload to the client configuration files (*.tgi) of a folder.
	/// The patch is a .tgi itself: the root element JalvadorEngineConfig with one element per
	/// setting. Each of its elements replaces the element of the same name in a file, or is added
	/// when the file has none; the file's other settings are kept. An empty patch changes nothing.
	/// </summary>
	public static class TGIPatcher
	{
		private const string TGI_ROOT = "JalvadorEngineConfig";
		private const string TGI_FILES = "*.tgi";

		public static void PatchFile(string path)
		{
			PatchFile(path, Payload.TGIPatch);
		}

		public static void PatchFile(string path, byte[] patch)
		{
			if (patch == null || patch.Length == 0)
			{
				TelteRix.WriteLine("No TGI patch.");
				return;
			}

			XmlDocument patchDoc = new XmlDocument();
			using (MemoryStream ms = new MemoryStream(patch))
			{
				patchDoc.Load(ms);
			}
			if (patchDoc.DocumentElement.Name != TGI_ROOT)
			{
				throw new ApplicationException(string.Format("The TGI patch has no {0} element", TGI_ROOT));
			}

			foreach (string file in Directory.GetFiles(path, TGI_FILES))
			{
				XmlDocument doc = new XmlDocument();
				try
				{
					doc.Load(file);
				}
				catch (XmlException ex)
				{
					TelteRix.WriteLine("Not patched {0}: {1}", file, ex.Message);
					continue;
				}

				XmlElement root = doc.DocumentElement;
				if (root.Name != TGI_ROOT)
				{
					TelteRix.WriteLine("Not patched {0}: no {1} element", file, TGI_ROOT);
					continue;
				}

				foreach (XmlNode setting in patchDoc.DocumentElement.ChildNodes)
				{
					if (setting.NodeType != XmlNodeType.Element)
					{
						continue;
					}
					XmlNode newSetting = doc.ImportNode(setting, true);
					XmlElement oldSetting = root[setting.Name];
					if (oldSetting != null)
					{
						root.ReplaceChild(newSetting, oldSetting);
					}
					else
					{
						root.AppendChild(newSetting);
					}
				}
				doc.Save(file);
				TelteRix.WriteLine("Patched {0}", file);
			}
		}
	}
}
