/*
 * Holds the variable and VR names found on one line of BASIC text, refilled from scratch on each
 * Update through a Parser_BAS.EnumParts callback.
 */
using System.Collections.Generic;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor.BASIC
{
    internal class ParsedLine
    {
        public readonly List<string> Variables = new List<string>();
        public readonly List<string> VR = new List<string>();
        public void Clear()
        {
            Variables.Clear();
            VR.Clear();
        }

        public void Update(string lineText)
        {
            Clear();
            Parser_BAS.EnumParts(lineText, Parser_BAS.Part.Variable | Parser_BAS.Part.VR, OnPartFound);
        }

        /// <summary>
        /// Repeated names on a line are added once per occurrence, and parts of any other type are
        /// ignored.
        /// </summary>
        private bool OnPartFound(string part, Parser_BAS.Part type, int pos)
        {
            if (type == Parser_BAS.Part.Variable)
                Variables.Add(part);
            else if (type == Parser_BAS.Part.VR)
                VR.Add(part);

            return true;
        }
    }
}
