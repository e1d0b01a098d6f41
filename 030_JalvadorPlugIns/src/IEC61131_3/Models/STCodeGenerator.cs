using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Turns the code generators' XML trees into structured text and reads structured text back
    /// into such a tree.
    /// The global data's trees: "types" gives a TYPE ... END_TYPE block (a structure or union as
    /// STRUCT/UNION ... END_STRUCT/END_UNION, an enumeration as "(A, B)", a bit field as
    /// "BASE (name:bit, ...)"), "variables" a VAR_GLOBAL ... END_VAR block, in the forms the ST
    /// parser reads.
    /// The other generators' trees: a &lt;code&gt; element with start and stop texts becomes a
    /// section framed by the comments (*start*) and (*stop*); a property the comment
    /// (*#name=value*) (one '#' per level), a comment (*text*), a set "variable := value;", a table
    /// one "variable[index] := value;" per entry (the variable the table element names, else
    /// TABLE) and a br an empty line.
    /// </summary>
    public class STCodeGenerator : CodeGeneratorBase
    {
        private static readonly Regex s_propertyLine = new Regex(@"^\(\*(#+)([^=]+)=(.*)\*\)$");
        private static readonly Regex s_commentLine = new Regex(@"^\(\*(.*)\*\)$", RegexOptions.Singleline);
        private static readonly Regex s_setLine = new Regex(@"^([A-Za-z_][A-Za-z0-9_]*)\s*:=\s*(.*?);?$");
        private static readonly Regex s_tableLine = new Regex(@"^([A-Za-z_][A-Za-z0-9_]*)\[\s*([^\]]+)\]\s*:=\s*(.*?);?$");
        private static readonly Regex s_varBlockStart = new Regex(@"^\s*(VAR|VAR_INPUT|VAR_OUTPUT|VAR_IN_OUT|VAR_GLOBAL|VAR_EXTERNAL|VAR_TEMP)\b", RegexOptions.IgnoreCase);
        private static readonly Regex s_varBlockEnd = new Regex(@"^\s*END_VAR\b", RegexOptions.IgnoreCase);

        private readonly IProject _project;

        public STCodeGenerator(IProject project)
        {
            _project = project;
        }

        public IProject Project
        {
            get { return _project; }
        }

        protected override string IndentString
        {
            get { return "    "; }
        }

        #region Generation

        protected override void GenerateCodeCore(XElement element, StreamWriter stream, bool addNewLines)
        {
            if (element == null)
                return;

            switch (element.Name.LocalName)
            {
                case "code":
                case "types":
                case "variables":
                    BeginGenerateCodeCore(element, stream, addNewLines);
                    foreach (XElement item in element.Elements())
                        GenerateCodeCore(item, stream, addNewLines);
                    EndGenerateCodeCore(element, stream, addNewLines);
                    break;

                case "type":
                    foreach (XElement item in element.Elements())
                        WriteType(item, stream, addNewLines);
                    break;

                case "variable":
                case "member":
                    WriteVariable(element, stream, addNewLines);
                    break;

                case "property":
                    WriteLine(stream, "(*" + new string('#', Math.Max(1, (int?)element.Attribute("level") ?? 1))
                        + (string)element.Attribute("name") + "=" + (string)element.Attribute("value") + "*)", addNewLines);
                    break;

                case "comment":
                    string text = (string)element.Attribute("text") ?? ChildValue(element, "comment") ?? element.Value;
                    foreach (string line in Lines(text))
                        WriteLine(stream, "(*" + line + "*)", addNewLines);
                    break;

                case "error":
                    WriteLine(stream, "(*" + (string)element.Attribute("message") + "*)", addNewLines);
                    break;

                case "set":
                    WriteLine(stream, (string)element.Attribute("variable") + " := " + (string)element.Attribute("value") + ";", addNewLines);
                    break;

                case "table":
                    WriteTable(element, stream, addNewLines);
                    break;

                case "br":
                    WriteLine(stream, string.Empty, addNewLines);
                    break;

                case "line":
                    WriteLine(stream, (string)element.Attribute("text") ?? string.Empty, addNewLines);
                    break;

                default:
                    if (element.HasElements)
                    {
                        foreach (XElement item in element.Elements())
                            GenerateCodeCore(item, stream, addNewLines);
                    }
                    else if (!string.IsNullOrEmpty(element.Value))
                    {
                        foreach (string line in Lines(element.Value.Trim()))
                            WriteLine(stream, line.Trim(), addNewLines);
                    }
                    break;
            }
        }

        /// <summary>
        /// Opens a TYPE or VAR_GLOBAL block, or writes the start comment of a section (a code
        /// element without a start text writes nothing).
        /// </summary>
        protected override void BeginGenerateCodeCore(XElement element, StreamWriter stream, bool addNewLines)
        {
            switch (element.Name.LocalName)
            {
                case "types":
                    WriteLine(stream, STParser.TYPE, addNewLines);
                    Indent();
                    break;
                case "variables":
                    WriteLine(stream, STParser.VAR_GLOBAL, addNewLines);
                    Indent();
                    break;
                default:
                    string start = (string)element.Attribute("start");
                    if (!string.IsNullOrEmpty(start))
                        WriteLine(stream, "(*" + start + "*)", addNewLines);
                    break;
            }
        }

        protected override void EndGenerateCodeCore(XElement element, StreamWriter stream, bool addNewLines)
        {
            switch (element.Name.LocalName)
            {
                case "types":
                    Unindent();
                    WriteLine(stream, STParser.END_TYPE, addNewLines);
                    break;
                case "variables":
                    Unindent();
                    WriteLine(stream, STParser.END_VAR, addNewLines);
                    break;
                default:
                    string stop = (string)element.Attribute("stop");
                    if (!string.IsNullOrEmpty(stop))
                        WriteLine(stream, "(*" + stop + "*)", addNewLines);
                    break;
            }
        }

        private void WriteType(XElement type, StreamWriter stream, bool addNewLines)
        {
            string name = ChildValue(type, "name");
            string comment = ChildValue(type, "comment");
            if (!string.IsNullOrEmpty(comment))
                WriteLine(stream, "(*" + comment + "*)", addNewLines);

            switch (type.Name.LocalName)
            {
                case "structure":
                case "union":
                    bool isStruct = type.Name.LocalName == "structure";
                    WriteLine(stream, name + " : " + (isStruct ? STParser.STRUCT : STParser.UNION), addNewLines);
                    Indent();
                    foreach (XElement member in Children(type, "members").SelectMany(m => m.Elements()))
                        WriteVariable(member, stream, addNewLines);
                    Unindent();
                    WriteLine(stream, (isStruct ? STParser.END_STRUCT : STParser.END_UNION) + ";", addNewLines);
                    break;

                case "enumerated":
                    IEnumerable<string> values = Children(type, "values").SelectMany(v => v.Elements()).Select(v => ChildValue(v, "name"));
                    WriteLine(stream, name + " : (" + string.Join(", ", values) + ");", addNewLines);
                    break;

                case "bitfield":
                    IEnumerable<string> bits = Children(type, "bits").SelectMany(b => b.Elements())
                        .Select(b => ChildValue(b, "name") + ":" + ChildValue(b, "bit"));
                    WriteLine(stream, name + " : " + ChildValue(type, "base") + " (" + string.Join(", ", bits) + ");", addNewLines);
                    break;
            }
        }

        /// <summary>
        /// "[RETAIN ][CONSTANT ]name : [ARRAY [0 .. n-1] OF ]type[ := init]; (*comment*)".
        /// </summary>
        private void WriteVariable(XElement variable, StreamWriter stream, bool addNewLines)
        {
            StringBuilder line = new StringBuilder();
            if (string.Equals(ChildValue(variable, "isreadonly"), "true", StringComparison.OrdinalIgnoreCase))
                line.Append("CONSTANT ");
            if (string.Equals(ChildValue(variable, "retain"), "true", StringComparison.OrdinalIgnoreCase))
                line.Append("RETAIN ");
            line.Append(ChildValue(variable, "name")).Append(" : ");

            string dimensions = ChildValue(variable, "dimensions");
            if (!string.IsNullOrWhiteSpace(dimensions))
            {
                IEnumerable<string> bounds = dimensions.Split(',').Select(d => string.Format("0 .. {0}", int.Parse(d.Trim()) - 1));
                line.Append("ARRAY [").Append(string.Join(", ", bounds)).Append("] OF ");
            }

            string type = ChildValue(variable, "type");
            line.Append(type);
            string length = ChildValue(variable, "length");
            if (string.Equals(type, SharedLibrary.Global.SystemDataTypes.STRING, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(length) && length != "0")
                line.Append("[").Append(length).Append("]");

            string initialValue = ChildValue(variable, "initvalue");
            if (!string.IsNullOrEmpty(initialValue))
                line.Append(" := ").Append(initialValue);
            line.Append(";");

            string comment = ChildValue(variable, "comment");
            if (!string.IsNullOrEmpty(comment))
                line.Append(" (*").Append(comment).Append("*)");
            WriteLine(stream, line.ToString(), addNewLines);
        }

        private void WriteTable(XElement element, StreamWriter stream, bool addNewLines)
        {
            string variable = (string)element.Attribute("variable") ?? "TABLE";
            string index = (string)element.Attribute("index");
            int i = 0;
            foreach (string value in element.Elements("entry").Select(e => (string)e.Attribute("value")))
            {
                WriteLine(stream, string.Format("{0}[{1}] := {2};", variable, i == 0 ? index : index + " + " + i, value), addNewLines);
                i++;
            }
        }

        private void WriteLine(StreamWriter stream, string text, bool addNewLines)
        {
            ApplyIndent(stream);
            stream.Write(text);
            if (addNewLines)
                NewLine(stream);
        }

        private static string ChildValue(XElement element, string name)
        {
            XElement child = element.Elements().FirstOrDefault(e => e.Name.LocalName == name);
            return child?.Value;
        }

        private static IEnumerable<XElement> Children(XElement element, string name)
        {
            return element.Elements().Where(e => e.Name.LocalName == name);
        }

        private static IEnumerable<string> Lines(string text)
        {
            return (text ?? string.Empty).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
        }

        #endregion

        #region Parsing

        public override XElement Parse(IItemBase program)
        {
            IECObjectPOU pou = program as IECObjectPOU;
            return Parse(pou != null ? pou.Text : File.ReadAllText(program.FileNameAndPath));
        }

        /// <summary>
        /// Reads structured text into a &lt;code&gt; tree. A comment (*Start X*) opens a section
        /// only when a later comment (*Stop X*) closes it; each section records its first and last
        /// line (0-based). Source that is one section and nothing else gives that section itself.
        /// </summary>
        public override XElement Parse(string source)
        {
            string[] lines = (source ?? string.Empty).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            XElement root = new XElement("code");
            Stack<XElement> open = new Stack<XElement>();
            open.Push(root);

            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0)
                    continue;

                XElement current = open.Peek();
                Match comment = s_commentLine.Match(line);
                if (comment.Success)
                {
                    string text = comment.Groups[1].Value;
                    if (open.Count > 1 && text == (string)current.Attribute("stop"))
                    {
                        current.Add(new XAttribute("lastLine", i));
                        open.Pop();
                        continue;
                    }

                    if (text.StartsWith("Start "))
                    {
                        string stop = "Stop " + text.Substring("Start ".Length);
                        if (lines.Skip(i + 1).Any(l => l.Trim() == "(*" + stop + "*)"))
                        {
                            XElement section = new XElement("code", new XAttribute("start", text), new XAttribute("stop", stop), new XAttribute("firstLine", i));
                            current.Add(section);
                            open.Push(section);
                            continue;
                        }
                    }

                    Match property = s_propertyLine.Match(line);
                    if (property.Success)
                        current.Add(new XElement("property",
                            new XAttribute("name", property.Groups[2].Value.Trim()),
                            new XAttribute("value", property.Groups[3].Value.Trim()),
                            new XAttribute("level", property.Groups[1].Value.Length)));
                    else
                        current.Add(new XElement("comment", new XAttribute("text", text)));
                    continue;
                }

                Match table = s_tableLine.Match(line);
                if (table.Success)
                {
                    current.Add(new XElement("table", new XAttribute("variable", table.Groups[1].Value), new XAttribute("index", table.Groups[2].Value.Trim()),
                        new XElement("entry", new XAttribute("value", table.Groups[3].Value.Trim()))));
                    continue;
                }

                Match set = s_setLine.Match(line);
                if (set.Success)
                    current.Add(new XElement("set", new XAttribute("variable", set.Groups[1].Value), new XAttribute("value", set.Groups[2].Value.Trim())));
                else
                    current.Add(new XElement("line", new XAttribute("text", line)));
            }

            List<XElement> only = root.Elements().ToList();
            if (only.Count == 1 && only[0].Name.LocalName == "code" && only[0].Attribute("lastLine") != null)
            {
                only[0].Remove();
                return only[0];
            }
            return root;
        }

        /// <summary>
        /// Splits structured text into its declarations (the VAR ... END_VAR blocks) and its code
        /// (every other line).
        /// </summary>
        public static void SplitCode(string source, out string code, out string variables)
        {
            StringBuilder codeText = new StringBuilder();
            StringBuilder variablesText = new StringBuilder();
            bool inVariables = false;
            foreach (string line in Lines(source))
            {
                if (!inVariables && s_varBlockStart.IsMatch(line))
                    inVariables = true;
                if (inVariables)
                {
                    variablesText.AppendLine(line);
                    if (s_varBlockEnd.IsMatch(line))
                        inVariables = false;
                }
                else
                    codeText.AppendLine(line);
            }
            code = codeText.ToString().Trim('\r', '\n');
            variables = variablesText.ToString().Trim('\r', '\n');
        }

        #endregion

        #region Replacing

        public override bool CanReplace(IItemBase program, out string reason)
        {
            IECObjectPOU pou = program as IECObjectPOU;
            if (program == null || !program.IsEditableItem || (pou != null && (pou.IsProtected || pou.IsLocked || pou.Language != POULanguage.ST)))
            {
                reason = SharedLibrary.Properties.Localizable.StrProgramIsNotEditable;
                return false;
            }
            reason = null;
            return true;
        }

        /// <summary>
        /// Replaces each existing section, as found by <see cref="Parse(IItemBase)"/>, with the code
        /// of the replacement at the same position, and saves the program. Sections are replaced
        /// from the bottom up so the recorded line numbers stay valid.
        /// </summary>
        public override void Replace(IItemBase program, IEnumerable<XElement> existing, IEnumerable<XElement> replacement)
        {
            IECObjectPOU pou = program as IECObjectPOU;
            string text = pou != null ? pou.Text : File.ReadAllText(program.FileNameAndPath);
            List<string> lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).ToList();
            var pairs = existing.Zip(replacement, (e, r) => new { First = (int)e.Attribute("firstLine"), Last = (int)e.Attribute("lastLine"), Code = r })
                .OrderByDescending(p => p.First);
            foreach (var pair in pairs)
            {
                string code;
                using (MemoryTextStream generated = CreateMemoryTextStream())
                {
                    Transform(pair.Code, generated.Writer);
                    code = generated.ToString();
                }
                lines.RemoveRange(pair.First, pair.Last - pair.First + 1);
                lines.InsertRange(pair.First, code.TrimEnd('\r', '\n').Split(new[] { "\r\n" }, StringSplitOptions.None));
            }
            string result = string.Join("\r\n", lines);
            if (pou != null)
                pou.Text = result;
            else
                File.WriteAllText(program.FileNameAndPath, result);
        }

        #endregion
    }
}
