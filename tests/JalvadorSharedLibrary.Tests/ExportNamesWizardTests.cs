using Jalvador.SharedLibrary;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    public class ExportNamesWizardTests
    {
        private class Column : ExportNamesWizard.ExportProperty<string[]>
        {
            private readonly int _index;
            public Column(int index) { _index = index; }
            public override string DisplayName => "Column" + _index;
            public override string GetFormattedText(string[] line) => line[_index];
        }

        private class Context : ExportNamesWizard.ExportNamesContext<string[]>
        {
            public override void DoExport() { }
        }

        [Fact]
        public void AFieldWithACommaOrAQuoteIsExportedAsOneField()
        {
            var context = new Context();
            context.PropertiesToExport.Add(new Column(0));
            context.PropertiesToExport.Add(new Column(1));

            var line = context.FormatLine(new[] { "3", "Input A, \"left\"" });

            Assert.Equal(new[] { "3", "Input A, \"left\"" }, CSVFile.ParseCSVLine(line, ','));
        }
    }
}
