using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Jalvador.PlugIns.IEC61131_3.Models;
using Xunit;

namespace IECProjectProvider.MPPlugIn.Tests
{
    // The ST code generator: a template of types and global variables written as structured text,
    // the text read back by the model's parser; sections framed by (*Start*)/(*Stop*) comments read
    // back; a program's text split into its declarations and its code.
    public class STCodeGeneratorTests
    {
        static string Generate(XElement template)
        {
            var generator = new STCodeGenerator(null);
            using (var stream = new MemoryStream())
            {
                using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
                    generator.Transform(template, writer);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        [Fact]
        public void TypesAreWrittenAsTextTheParserReadsBack()
        {
            string source = "TYPE\r\n  Colour : (Red, Green, Blue);\r\n  Point : STRUCT\r\n    X : DINT;\r\n    Y : DINT;\r\n  END_STRUCT;\r\n  Flags : BYTE (Ready:0, Busy:1);\r\nEND_TYPE\r\n";
            var parsed = STParser.ParseTypes(source, new List<ParserException>()).ToList();
            var template = new XElement("types", parsed.Select(t => t.Serialize()));

            string text = Generate(template);
            Assert.StartsWith("TYPE", text.TrimStart());
            Assert.Contains("Colour : (Red, Green, Blue);", text);
            Assert.Contains("END_STRUCT;", text);
            Assert.Contains("Flags : BYTE (Ready:0, Busy:1);", text);

            var errors = new List<ParserException>();
            var again = STParser.ParseTypes(text, errors).ToList();
            Assert.Empty(errors);
            Assert.Equal(parsed.Select(t => t.Name), again.Select(t => t.Name));
            Assert.Equal(parsed.Select(t => t.Serialize().ToString()), again.Select(t => t.Serialize().ToString()));
        }

        [Fact]
        public void GlobalVariablesAreWrittenAsDeclarations()
        {
            var template = new XElement("variables",
                new XElement("variable", new XElement("name", "Speed"), new XElement("type", "REAL"), new XElement("initvalue", "1.5"), new XElement("comment", "mm/s")),
                new XElement("variable", new XElement("name", "Samples"), new XElement("type", "INT"), new XElement("dimensions", "10")),
                new XElement("variable", new XElement("name", "Label"), new XElement("type", "STRING"), new XElement("length", "32"), new XElement("retain", "true")),
                new XElement("variable", new XElement("name", "Limit"), new XElement("type", "DINT"), new XElement("isreadonly", "true"), new XElement("initvalue", "100")));

            string[] lines = Generate(template).Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()).ToArray();
            Assert.Equal(new[]
            {
                "VAR_GLOBAL",
                "Speed : REAL := 1.5; (*mm/s*)",
                "Samples : ARRAY [0 .. 9] OF INT;",
                "RETAIN Label : STRING[32];",
                "CONSTANT Limit : DINT := 100;",
                "END_VAR",
            }, lines);
        }

        [Fact]
        public void SectionsAndSetsAreReadBack()
        {
            string source = "(*Start Init*)\r\n(*#axis=2*)\r\nSpeed := 10;\r\nTABLE[4] := 7;\r\n(*Stop Init*)";
            XElement code = new STCodeGenerator(null).Parse(source);
            Assert.Equal("Start Init", (string)code.Attribute("start"));
            Assert.Equal(0, (int)code.Attribute("firstLine"));
            Assert.Equal(4, (int)code.Attribute("lastLine"));
            var property = code.Element("property");
            Assert.Equal("axis", (string)property.Attribute("name"));
            Assert.Equal("2", (string)property.Attribute("value"));
            Assert.Equal("10", (string)code.Element("set").Attribute("value"));
            Assert.Equal("4", (string)code.Element("table").Attribute("index"));

            // an unclosed start comment is a plain comment
            XElement open = new STCodeGenerator(null).Parse("(*Start Loop*)\r\nX := 1;");
            Assert.Equal("code", open.Name.LocalName);
            Assert.Null(open.Attribute("start"));
            Assert.Equal("Start Loop", (string)open.Element("comment").Attribute("text"));
        }

        [Fact]
        public void ProgramTextIsSplitIntoDeclarationsAndCode()
        {
            string source = "VAR\r\n  Count : DINT;\r\nEND_VAR\r\nCount := Count + 1;\r\nVAR_INPUT\r\n  Delta : DINT;\r\nEND_VAR\r\nIF Count > 10 THEN Count := 0; END_IF;";
            string code, variables;
            STCodeGenerator.SplitCode(source, out code, out variables);
            Assert.Equal("Count := Count + 1;\r\nIF Count > 10 THEN Count := 0; END_IF;", code.Replace(System.Environment.NewLine, "\r\n"));
            Assert.Equal(new[] { "Count", "Delta" }, STParser.ParseVariables(variables, null, null).SelectMany(s => s.Variables).Select(v => v.Name.ToString()).ToArray());
        }
    }
}
