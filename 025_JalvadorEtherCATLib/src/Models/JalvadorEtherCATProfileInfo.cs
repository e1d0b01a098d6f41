/*
 * Reads profile descriptions from XML: a ProfileDescriptions element holds Profile elements, each
 * with ProfileNo and Mode attributes and Name children keyed by an LcId attribute. The constructor
 * is private, so instances come only from DescriptionsFromXml. DisplayName picks the name for the
 * current UI culture's LCID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Threading;

namespace Jalvador.EtherCATLib.Models
{
    public class JalvadorEtherCATProfileInfo
    {
        const string s_keyProfileDescriptions = "ProfileDescriptions";
        const string s_keyProfile = "Profile";
        const string s_keyName = "Name";
        const string s_keyProfileNo = "ProfileNo";
        const string s_keyCtrlMode = "Mode";
        const string s_keyLcid = "LcId";

        JalvadorEtherCATProfileInfo(int profileNo, int ctrlMode, Dictionary<int, string> displayNames)
        {
            ProfileNo = profileNo;
            CtrlMode = ctrlMode;
            DisplayNames = displayNames;
        }

        public int ProfileNo { get; }

        public int CtrlMode { get; }

        public Dictionary<int, string> DisplayNames { get; }

        /// <summary>
        /// When the current culture's LCID has no entry the lookup throws and the first stored name
        /// is used instead; with no names at all the result is null.
        /// </summary>
        public string DisplayName
        {
            get
            {
                try
                {
                    return DisplayNames[Thread.CurrentThread.CurrentUICulture.LCID];
                }
                catch (Exception)
                {
                    return DisplayNames.Values.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// A missing attribute reads as an empty string, so a missing or non-numeric ProfileNo or
        /// Mode makes int.Parse throw, and nothing here catches it.
        /// </summary>
        static JalvadorEtherCATProfileInfo ProfileFromXml(XmlElement xmlElement)
        {
            return new JalvadorEtherCATProfileInfo(
                int.Parse(xmlElement.GetAttribute(s_keyProfileNo)),
                int.Parse(xmlElement.GetAttribute(s_keyCtrlMode)),
                LoadNames(xmlElement));
        }

        /// <summary>
        /// Element names are compared ignoring case. A Name element whose LcId does not parse is
        /// skipped; a later Name with the same LcId overwrites an earlier one.
        /// </summary>
        static Dictionary<int, string> LoadNames(XmlElement xmlElement)
        {
            var result = new Dictionary<int, string>();

            foreach (var node in xmlElement.ChildNodes.OfType<XmlElement>())
            {
                if (string.Compare(node.Name, s_keyName, true) == 0)
                {
                    try
                    {
                        var lcidStr = node.GetAttribute(s_keyLcid);
                        result[int.Parse(lcidStr)] = node.InnerText;
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the first element named ProfileDescriptions, ignoring case; returns null for null
        /// input or when no such element exists. The result is lazy, so parse errors surface only
        /// while enumerating and each enumeration builds new objects.
        /// </summary>
        public static IEnumerable<JalvadorEtherCATProfileInfo> DescriptionsFromXml(IEnumerable<XmlElement> elements)
        {
            if (elements != null)
            {
                var childElement = elements.FirstOrDefault(e => string.Compare(e.Name, s_keyProfileDescriptions, true) == 0);
                if (childElement != null)
                {
                    return childElement.ChildNodes.OfType<XmlElement>()
                        .Where(p => string.Compare(p.Name, s_keyProfile, true) == 0)
                        .Select(p => ProfileFromXml(p));
                }
            }

            return null;
        }
    }
}
