/*
 * Lists and selects FPGA images on the controller. ExecuteEnumImages sends FPGA_PROGRAM(-1) and
 * parses each reply line of the form "program: (hex) description" into an FPGAImage_t.
 * ExecuteProgram sends FPGA_PROGRAM with the chosen variant.
 */
using System;
using System.Collections.Generic;

namespace Jalvador.CommunicationsLibrary
{
	public class FPGA_PROGRAM : Command
	{
		public class FPGAImage_t
		{
			public int Program { get; set; }
			public int ImageID { get; set; }
			public int Version { get; set; }
			public string Description { get; set; }
		}

		public static bool ExecuteEnumImages(CommandQueue commandQueue, out IEnumerable<FPGAImage_t> availableImages, ICommunicationsContext context)
		{
			List<FPGAImage_t> outImages = new List<FPGAImage_t>();
			availableImages = null;

			string response = string.Empty;

			if (!Execute(commandQueue, "FPGA_PROGRAM(-1)", out response, context))
            {
                return false;
            }

			// Only '\r' splits lines; a following '\n' stays at the start of the next line and is
			// removed by the Trim on the program number. Lines with no numeric prefix before ':'
			// or no parenthesised hex value are silently dropped, so a successful call can still
			// return an empty list.
			String[] responseLines = response.Split(new char[] { '\r' });
			foreach (String line in responseLines)
			{
				string linecopy = line;
				FPGAImage_t image = new FPGAImage_t();
				int ci = linecopy.IndexOf(':');
				if (ci > 0)
				{
					string sprogram = linecopy.Substring(0, ci).Trim();
					int program = 0;
					if (int.TryParse(sprogram, out program))
					{
						image.Program = program;
						linecopy = linecopy.Substring(ci);
						int po = linecopy.IndexOf('(');
						int pc = linecopy.IndexOf(')');
						if (pc > po && pc >= 0)
						{
							//version and IDs
							string imageInfo = linecopy.Substring(po + 1, pc - po - 1).Trim();
							try
							{
								// The low byte is the version and the next byte the image ID, so
								// "0305" gives ImageID 3 and Version 5. Higher bytes are ignored,
								// and text that is not valid hex skips the line.
								int hIV = System.Convert.ToInt32(imageInfo, 16);
								int iVersion = hIV & 0x000000FF;
								int iImageID = (hIV & 0x0000FF00) >> 8;
								image.ImageID = iImageID;
								image.Version = iVersion;
							}
							catch (Exception)
							{
								continue;
							}
							linecopy = linecopy.Substring(pc + 1);
							image.Description = linecopy.Trim();
							outImages.Add(image);
						}
					}
				}
			}

			availableImages = outImages;
			return true;
		}

        /// <summary>
        /// Selects the FPGA image configuration
        /// </summary>
        /// <param name="commandQueue">Command queue</param>
        /// <param name="variant">The new variant</param>
        /// <param name="context">Communications context</param>
        /// <returns>True if the command succeeded</returns>
        public static bool ExecuteProgram(CommandQueue commandQueue, int variant, ICommunicationsContext context)
		{
			return Execute(commandQueue, string.Format("FPGA_PROGRAM({0})", variant), context);
		}
	}
}
