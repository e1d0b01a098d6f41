/*
 * Checks whether a string has the form of a dotted four-part IPv4 address.
 */
using System;
using System.Net;

namespace Jalvador.PlugIns.HMIDesigner
{
    public static class Utils
    {
        public static bool IsIPAddress(string s)
        {
            IPAddress iPAddress;
            // False here only when TryParse fails and the string is null or empty; every other
            // string goes on to the four-part check, whatever TryParse returned.
            if (!IPAddress.TryParse(s, out iPAddress) && String.IsNullOrEmpty(s))
                return false;
            // Exactly four dot-separated parts are needed; a string with three parts returns
            // false.
            string[] strArray = s.Split('.');
            if (strArray.Length != 4)
            {
                return false;
            }
            foreach (string str in strArray)
            {
                ushort num;
                // ushort.TryParse rejects an empty part or a non-numeric part; values from 256 up
                // to 65535 parse and are then rejected by the range check.
                if (!ushort.TryParse(str, out num))
                {
                    return false;
                }
                if (num > 255)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
