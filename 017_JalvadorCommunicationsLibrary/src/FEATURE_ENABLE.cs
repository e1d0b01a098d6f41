/*
 * Reads and sets feature-enable state on the controller. ExecuteGetInfo sends the bare
 * FEATURE_ENABLE command and uses infoParser to pull the security code, confirmation code and
 * enabled feature numbers out of the reply. The two setters send the same command with a quoted
 * password and a parenthesised argument list.
 */
using System;
using Jalvador.CommunicationsLibrary.Properties;
using System.Text.RegularExpressions;

namespace Jalvador.CommunicationsLibrary
{
	public class FEATURE_ENABLE : Command

	{
		/// <summary>
		/// Group 1 is 13 digits plus one digit or '/'. Group 2 is six or more uppercase letters or
		/// digits. Group 5 holds one capture for each feature number in the list, and "none" leaves
		/// it unmatched.
		/// </summary>
		private static Regex infoParser = new Regex(@"Security code=(\d{13}[\d/]), Confirmation code=([A-Z\d]{6,})\s+Enabled features: (none|( ?(\d+))+)\s*",
			RegexOptions.Compiled | RegexOptions.Singleline);

		public struct Info_t
		{
			public string securityCode;
			public string confirmationCode;
			public int[] featureCodes;
		}

		public static bool ExecuteGetInfo(CommandQueue commandQueue, out Info_t info, ICommunicationsContext context)
		{
			info = new Info_t();

			string response;
			if (!Execute(commandQueue, "FEATURE_ENABLE", out response, context))
			{
				return false;
			}

			var match = infoParser.Match(response);
			var matchGroups = match.Groups;

			if (!match.Success || !matchGroups[0].Success || !matchGroups[1].Success || !matchGroups[2].Success || !matchGroups[3].Success)
			{
				context.Error.Add(new ErrorContext.MinoLinError("FEATURE_ENABLE", -1, string.Format(Resources.ErrUnknownReply_0_, response)));
				return false;
			}

			info.securityCode = matchGroups[1].Value;
			info.confirmationCode = matchGroups[2].Value;
			// Example: "Enabled features: 3 17" gives featureCodes [3, 17]; for "none",
			// featureCodes is null rather than an empty array.
			if (matchGroups[5].Success)
			{
				var captures = matchGroups[5].Captures;
				info.featureCodes = new int[captures.Count];
				for (int i = 0; i < captures.Count; ++i)
				{
					int value;
					if (!Int32.TryParse(captures[i].Value, out value))
					{
						context.Error.Add(new ErrorContext.MinoLinError("FEATURE_ENABLE", -1, string.Format(Resources.ErrUnknownFeatureCodeFormat_0_, response)));
						return false;
					}
					info.featureCodes[i] = value;
				}
			}
			else
			{
				info.featureCodes = null;
			}

			return true;
		}

		public static bool ExecuteSetFeatureCode(CommandQueue commandQueue, int featureCode, string password, ICommunicationsContext context)
		{
			return Execute(commandQueue, string.Format("FEATURE_ENABLE \"{0}\" ({1})", password, featureCode), context);
		}

		public static bool ExecuteSetSerialNumber(CommandQueue commandQueue, int serialNumber, string password, ICommunicationsContext context)
		{
			// Same command with -1 in the first slot and the serial number second, e.g.
			// FEATURE_ENABLE "pw" (-1,1234).
			return Execute(commandQueue, string.Format("FEATURE_ENABLE \"{0}\" (-1,{1})", password, serialNumber), context);
		}
	}
}
