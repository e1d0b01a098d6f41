using Jalvador.SharedLibrary.UIBuilder.Configuration;
using Jalvador.SharedLibrary.UIBuilder.View.UIBuilders;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    public class UIBuilderScriptsTests
    {
        [Fact]
        public void AScriptThatCompilesWithAWarningStillEvaluatesItsFunctions()
        {
            var script = new UISetupScript
            {
                ClassName = "SetupScript",
                Source = "#warning kept for the test\npublic class SetupScript { public string Twice(string s) { return s + s; } }"
            };

            var engine = new UIBuilderContext.UIBuilderScrips(script);

            Assert.Equal("abab", engine.EvaluateFunction("Twice", new object[] { "ab" }));
        }
    }
}
