/*
 * Holds an event name and its list of actions, read from XML. FromXml walks the element's
 * children: "name" gives the text, and "actions" holds nested "action" texts. Any other element is
 * logged and reported as Unknown to the reader. It returns null, after logging, when the name is
 * missing or empty or when no action was read.
 */
using System;
using System.Collections.Generic;
using Jalvador.HMI;
using XmlNodeReadResult = Jalvador.BaseLib.XmlNodeReadResult;

namespace Jalvador.HMI.Support
{
	public class TGDEventData
	{
		public readonly string EventName;
		public readonly List<string> Actions;

		public TGDEventData(string name, List<string> actions)
		{
			EventName = name;
			Actions = actions;
		}

		public static TGDEventData FromXml(IJalvadorXmlReader reader)
		{
			string name = null;
			List<string> actions = null;
			reader.ReadXmlNode(null, r =>
			{
				switch (r.Name)
				{
					case "name":
						name = reader.ReadString();
						break;
					case "actions":
						reader.ReadXmlNode(null, r1 =>
						{
							switch (r1.Name)
							{
								case "action":
									string action = reader.ReadString();
									// The list is created only when the first action appears, so a
									// null list afterwards means no action element was found; an
									// empty "actions" element counts as none.
									if (actions == null)
										actions = new List<string>();
									actions.Add(action);
									break;
								default:
									TelteRix.WriteLine(string.Format("Action <{0}> is unknown", r1.Name));
									return XmlNodeReadResult.Unknown;
							}
							return XmlNodeReadResult.Parsed;
						});
						break;
					default:
						TelteRix.WriteLine(string.Format("Event <{0}> is unknown", r.Name));
						return XmlNodeReadResult.Unknown;
				}
				return XmlNodeReadResult.Parsed;
			});
			// An empty name is rejected like a missing one; for example, an element with actions
			// but no name yields null.
			if (string.IsNullOrEmpty(name))
			{
				TelteRix.WriteLine("Event with missing 'name' is ignored");
				return null;
			}
			if (actions == null)
			{
				TelteRix.WriteLine(string.Format("Event '{0}' with no actions is ignored", name));
				return null;
			}
			return new TGDEventData(name, actions);
		}
	}
}
