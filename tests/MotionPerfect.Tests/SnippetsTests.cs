using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Jalvador.SharedLibrary.TextEditing;
using Xunit;

namespace MotionPerfect.Tests
{
    public class SnippetsTests
    {
        /// <summary>
        /// The snippets of one of the program's resources as Snippets reads them (its SnippetSource holds WPF resource keys,
        /// which Mono cannot load, so the test stops at the definitions that Snippets deserializes).
        /// </summary>
        private static Snippets.CodeSnippet[] Read(string resourceName)
        {
            using (var stream = typeof(Jalvador.MotionPerfect.Connection).Assembly.GetManifestResourceStream(resourceName))
            {
                Assert.NotNull(stream);
                return ((Snippets.CodeSnippetsDefinitions)new XmlSerializer(typeof(Snippets.CodeSnippetsDefinitions)).Deserialize(stream)).Snippets;
            }
        }

        [Fact]
        public void TheBasicEditorsSnippetsAreReadFromTheProgramsOwnFiles()
        {
            // the names ProgramEditorContext_BAS and ProgramEditorContext_BAS_Library give as SnippetsFilePathName
            var program = Read("Jalvador.MotionPerfect.Editor.BAS.SnippetsDefinitions_BAS.xml");
            var forLoop = program.Single(s => s.Shortcut == "FOR");
            Assert.Equal("i", forLoop.Code.Substring(forLoop.SelectionStart, forLoop.SelectionLength));
            // every snippet's selection lies within its code
            Assert.All(program, s => Assert.InRange(s.SelectionStart + s.SelectionLength, 1, s.Code.Length));

            var function = Assert.Single(Read("Jalvador.MotionPerfect.Editor.BAS.SnippetsDefinitions_BAS_Library.xml"));
            Assert.Equal("FUNCTION", function.Shortcut);
            Assert.Equal("name", function.Code.Substring(function.SelectionStart, function.SelectionLength));
        }
    }
}
