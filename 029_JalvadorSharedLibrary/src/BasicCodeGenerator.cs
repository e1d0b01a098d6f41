using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Turns the generator's XML tree into BASIC and reads BASIC back into such a tree.
    /// A &lt;code&gt; element with start and stop texts becomes a section framed by the comment
    /// lines 'start and 'stop; a property becomes the comment line '#name=value (one '#' per
    /// level), a comment '&lt;text&gt;, a set "variable = value", a table TABLE(index, values...)
    /// and a br an empty line. Other elements are written through their children, or as their own
    /// text when they have none.
    /// </summary>
    public class BasicCodeGenerator : CodeGeneratorBase
    {
        /// <summary>
        /// Values per TABLE command; longer tables continue at index + n.
        /// </summary>
        private const int TableValuesPerLine = 8;

        private static readonly Regex _propertyLine = new Regex(@"^'(#+)([^=]+)=(.*)$");
        private static readonly Regex _setLine = new Regex(@"^([A-Za-z_][A-Za-z0-9_]*)\s*=\s*(.*)$");
        private static readonly Regex _tableLine = new Regex(@"^TABLE\s*\((.*)\)$", RegexOptions.IgnoreCase);

        #region Generation

        protected override void GenerateCodeCore(XElement element, StreamWriter stream, bool addNewLines)
        {
            if (element == null)
                return;

            switch (element.Name.LocalName)
            {
                case "code":
                    BeginGenerateCodeCore(element, stream, addNewLines);
                    foreach (XElement item in element.Elements())
                        GenerateCodeCore(item, stream, addNewLines);
                    EndGenerateCodeCore(element, stream, addNewLines);
                    break;

                case "property":
                    WriteLine(stream, "'" + new string('#', Math.Max(1, (int?)element.Attribute("level") ?? 1))
                        + (string)element.Attribute("name") + "=" + (string)element.Attribute("value"), addNewLines);
                    break;

                case "comment":
                    WriteLine(stream, "'" + (string)element.Attribute("text"), addNewLines);
                    break;

                case "error":
                    WriteLine(stream, "'" + (string)element.Attribute("message"), addNewLines);
                    break;

                case "set":
                    WriteLine(stream, (string)element.Attribute("variable") + " = " + (string)element.Attribute("value"), addNewLines);
                    break;

                case "table":
                    WriteTable(element, stream, addNewLines);
                    break;

                case "br":
                    WriteLine(stream, string.Empty, addNewLines);
                    break;

                default:
                    if (element.HasElements)
                    {
                        foreach (XElement item in element.Elements())
                            GenerateCodeCore(item, stream, addNewLines);
                    }
                    else if (!string.IsNullOrEmpty(element.Value))
                    {
                        foreach (var line in element.Value.Trim().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
                            WriteLine(stream, line.Trim(), addNewLines);
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes the start comment of a section; a code element without a start text writes nothing.
        /// </summary>
        protected override void BeginGenerateCodeCore(XElement element, StreamWriter stream, bool addNewLines)
        {
            var start = (string)element.Attribute("start");
            if (!string.IsNullOrEmpty(start))
                WriteLine(stream, "'" + start, addNewLines);
        }

        protected override void EndGenerateCodeCore(XElement element, StreamWriter stream, bool addNewLines)
        {
            var stop = (string)element.Attribute("stop");
            if (!string.IsNullOrEmpty(stop))
                WriteLine(stream, "'" + stop, addNewLines);
        }

        private void WriteTable(XElement element, StreamWriter stream, bool addNewLines)
        {
            var index = (string)element.Attribute("index");
            var values = element.Elements("entry").Select(e => (string)e.Attribute("value")).ToList();
            for (int first = 0; first < values.Count; first += TableValuesPerLine)
            {
                var line = new StringBuilder("TABLE(");
                line.Append(first == 0 ? index : index + " + " + first);
                foreach (var value in values.Skip(first).Take(TableValuesPerLine))
                    line.Append(", ").Append(value);
                line.Append(")");
                WriteLine(stream, line.ToString(), addNewLines);
            }
        }

        private void WriteLine(StreamWriter stream, string text, bool addNewLines)
        {
            ApplyIndent(stream);
            stream.Write(text);
            if (addNewLines)
                NewLine(stream);
        }

        #endregion

        #region Parsing

        public override XElement Parse(IItemBase program)
        {
            return Parse(File.ReadAllText(program.FileNameAndPath));
        }

        /// <summary>
        /// Reads BASIC source into a &lt;code&gt; tree. A comment "Start X" opens a section only
        /// when a later comment "Stop X" closes it; each section records its first and last line
        /// (0-based). Source that is one section and nothing else gives that section itself.
        /// </summary>
        public override XElement Parse(string source)
        {
            var lines = (source ?? string.Empty).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            var root = new XElement("code");
            var open = new Stack<XElement>();
            open.Push(root);

            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i].Trim();
                if (line.Length == 0)
                    continue;

                var current = open.Peek();
                if (line.StartsWith("'"))
                {
                    var text = line.Substring(1);
                    if (open.Count > 1 && text == (string)current.Attribute("stop"))
                    {
                        current.Add(new XAttribute("lastLine", i));
                        open.Pop();
                        continue;
                    }

                    if (text.StartsWith("Start "))
                    {
                        var stop = "Stop " + text.Substring("Start ".Length);
                        if (lines.Skip(i + 1).Any(l => l.Trim() == "'" + stop))
                        {
                            var section = new XElement("code", new XAttribute("start", text), new XAttribute("stop", stop), new XAttribute("firstLine", i));
                            current.Add(section);
                            open.Push(section);
                            continue;
                        }
                    }

                    var property = _propertyLine.Match(line);
                    if (property.Success)
                        current.Add(new XElement("property",
                            new XAttribute("name", property.Groups[2].Value.Trim()),
                            new XAttribute("value", property.Groups[3].Value.Trim()),
                            new XAttribute("level", property.Groups[1].Value.Length)));
                    else
                        current.Add(new XElement("comment", new XAttribute("text", text)));
                    continue;
                }

                var table = _tableLine.Match(line);
                if (table.Success)
                {
                    var args = table.Groups[1].Value.Split(',').Select(a => a.Trim()).ToList();
                    var element = new XElement("table", new XAttribute("index", args[0]));
                    foreach (var value in args.Skip(1))
                        element.Add(new XElement("entry", new XAttribute("value", value)));
                    current.Add(element);
                    continue;
                }

                var set = _setLine.Match(line);
                if (set.Success)
                    current.Add(new XElement("set", new XAttribute("variable", set.Groups[1].Value), new XAttribute("value", set.Groups[2].Value.Trim())));
                else
                    current.Add(new XElement("line", new XAttribute("text", line)));
            }

            var only = root.Elements().ToList();
            if (only.Count == 1 && only[0].Name.LocalName == "code" && only[0].Attribute("lastLine") != null)
            {
                only[0].Remove();
                return only[0];
            }
            return root;
        }

        #endregion

        #region Replacing

        public override bool CanReplace(IItemBase program, out string reason)
        {
            if (program == null || !program.IsEditableItem)
            {
                reason = Properties.Localizable.StrProgramIsNotEditable;
                return false;
            }
            reason = null;
            return true;
        }

        /// <summary>
        /// Replaces each existing section, as found by <see cref="Parse(IItemBase)"/>, with the code of
        /// the replacement at the same position, and saves the program file. Sections are replaced
        /// from the bottom up so the recorded line numbers stay valid.
        /// </summary>
        public override void Replace(IItemBase program, IEnumerable<XElement> existing, IEnumerable<XElement> replacement)
        {
            var lines = File.ReadAllText(program.FileNameAndPath).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).ToList();
            var pairs = existing.Zip(replacement, (e, r) => new { First = (int)e.Attribute("firstLine"), Last = (int)e.Attribute("lastLine"), Code = r })
                .OrderByDescending(p => p.First);
            foreach (var pair in pairs)
            {
                string code;
                using (var text = CreateMemoryTextStream())
                {
                    Transform(pair.Code, text.Writer);
                    code = text.ToString();
                }
                lines.RemoveRange(pair.First, pair.Last - pair.First + 1);
                lines.InsertRange(pair.First, code.TrimEnd('\r', '\n').Split(new[] { "\r\n" }, StringSplitOptions.None));
            }
            File.WriteAllText(program.FileNameAndPath, string.Join("\r\n", lines));
        }

        #endregion
    }
}
