using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Jalvador.PlugIns.IEC61131_3.Models;
using Xunit;

namespace IECProjectProvider.MPPlugIn.Tests
{
    // The IEC model's declarations parser (STParser), on texts as the editors hand it: types,
    // variables with their kinds, arrays and strings; then its error paths. (The model's project
    // classes, IECContainer and its programs, and the binding check through 029's binding
    // factory load WPF types and cannot run under Mono; the parser and the code generator are
    // what of the model runs here.)
    public class STParserTests
    {
        [Fact]
        public void TypesTextGivesItsTypes()
        {
            string text = "TYPE\r\n  (*primary colours*)\r\n  Colour : (Red, Green, Blue);\r\n  Point : STRUCT\r\n    X : DINT;\r\n    Y : DINT;\r\n  END_STRUCT;\r\n  Flags : BYTE (Ready:0, Busy:1);\r\nEND_TYPE\r\n";
            var errors = new List<ParserException>();
            var types = STParser.ParseTypes(text, errors).ToList();
            Assert.Empty(errors);
            Assert.Equal(new[] { "Colour", "Point", "Flags" }, types.Select(t => t.Name).ToArray());

            XElement colour = types[0].Serialize();
            Assert.Equal(new[] { "Red", "Green", "Blue" },
                         colour.Descendants("name").Skip(1).Select(n => n.Value).ToArray());
            Assert.Equal("primary colours", colour.Descendants("comment").First().Value.Trim());
            XElement point = types[1].Serialize();
            Assert.Equal(new[] { "X", "Y" }, point.Descendants("member").Select(m => m.Element("name").Value).ToArray());
        }

        [Fact]
        public void VariablesTextGivesItsDeclarations()
        {
            string text = "VAR\r\n  Count : DINT;\r\n  Name : STRING(20);\r\n  Table : ARRAY [0..9] OF INT;\r\nEND_VAR\r\n"
                        + "VAR_INPUT\r\n  Speed : REAL;\r\nEND_VAR\r\nVAR_OUTPUT\r\n  Done : BOOL;\r\nEND_VAR\r\n";
            var scopes = STParser.ParseVariables(text, null, null).ToList();
            var vars = scopes.SelectMany(s => s.Variables).ToList();
            Assert.Equal(new[] { "Count", "Name", "Table", "Speed", "Done" }, vars.Select(v => v.Name.ToString()).ToArray());

            var table = vars.Single(v => v.Name.ToString() == "Table");
            Assert.True(table.IsArray);
            Assert.Equal("0..9", table.Dimensions.ToString());
            Assert.Equal("INT", table.Type.ToString());
            Assert.True(vars.Single(v => v.Name.ToString() == "Speed").IsInput);
            Assert.True(vars.Single(v => v.Name.ToString() == "Done").IsOutput);
        }

        // a comment on its own line belongs to the next declaration and cuts nothing off it; a
        // VAR RETAIN block makes its variables retain
        [Fact]
        public void CommentLineAndRetainBlockReachTheDeclaration()
        {
            string text = "VAR RETAIN\n(*count of parts*)\nCount : DINT;\nEND_VAR\n";
            var vars = STParser.ParseVariables(text, null, null).SelectMany(s => s.Variables).ToList();
            Assert.Equal(new[] { "Count" }, vars.Select(v => v.Name.ToString()).ToArray());
            Assert.Equal("count of parts", vars[0].Comments.Single().ToString());
            Assert.NotNull(vars[0].IsRetain);
        }

        [Fact]
        public void RepeatedTypeNameIsRefused()
        {
            string text = "TYPE\r\n  Colour : (Red, Green);\r\n  COLOUR : (Blue);\r\nEND_TYPE\r\n";
            var e = Assert.Throws<ParserException>(() => STParser.ParseTypes(text, new List<ParserException>()).ToList());
            Assert.Contains("COLOUR", e.Message);
            Assert.Equal("COLOUR", e.Segment.ToString());
        }

        [Fact]
        public void TypeWithoutColonIsRefused()
        {
            string text = "TYPE\r\n  Colour (Red, Green);\r\nEND_TYPE\r\n";
            Assert.Throws<ParserException>(() => STParser.ParseTypes(text, new List<ParserException>()).ToList());
        }

        [Fact]
        public void DeclarationWithoutTypeIsRefused()
        {
            string text = "VAR\r\n  Count : ;\r\nEND_VAR\r\n";
            var e = Assert.Throws<ParserException>(() => STParser.ParseVariables(text, null, null).ToList());
            Assert.False(string.IsNullOrEmpty(e.Message));
        }

        [Fact]
        public void DeclarationWithoutColonIsRefused()
        {
            string text = "VAR\r\n  Count DINT;\r\nEND_VAR\r\n";
            Assert.Throws<ParserException>(() => STParser.ParseVariables(text, null, null).ToList());
        }
    }
}
