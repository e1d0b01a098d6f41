using ICSharpCode.AvalonEdit.Document;
using Jalvador.SharedLibrary.TextEditing;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    public class TextEditingTests
    {
        [Fact]
        public void LineIteratorWalksTheProgramLinesWithTheirOffsets()
        {
            var doc = new TextDocument { Text = "PRINT 1\r\nGOTO 10\nEND" };
            var it = new DocumentLineIterator(doc);
            Assert.True(it.MoveNext());
            Assert.Equal(0, it.LineIndex);
            Assert.Equal("PRINT 1", it.Text);
            Assert.True(it.MoveNext());
            Assert.Equal(9, it.Offset);
            Assert.Equal("GOTO 10", it.Text);
            Assert.True(it.MoveNext());
            Assert.Equal(2, it.LineIndex);
            Assert.Equal("END", it.Text);
            Assert.False(it.MoveNext());
            Assert.Equal(-1, it.LineIndex);
        }

        [Fact]
        public void AsciiConverterReplacesEveryNonAsciiCharacter()
        {
            var converter = new AsciiConverter('?');
            Assert.Equal(4, AsciiConverter.CheckOutOfRange("SPD=\u00b5"));
            Assert.Equal("'T=20?C ?", converter.ConvertToASCII("'T=20\u00b0C \u00e9"));
            var plain = "MOVE 1";
            Assert.Same(plain, converter.ConvertToASCII(plain));
        }

        [Fact]
        public void EditAccumulatorShiftsChangedLinesAndCancelsALineAddedThenRemoved()
        {
            var edits = new EditAccumulator();
            edits.Add(EditAccumulator.EditType.Change, 5);
            edits.Add(EditAccumulator.EditType.Add, 2);
            Assert.Equal(EditAccumulator.EditType.Add, edits.Edits[0]._type);
            Assert.Equal(6, edits.Edits[1]._lineEditor);

            edits.Add(EditAccumulator.EditType.Remove, 2);
            var change = Assert.Single(edits.Edits);
            Assert.Equal(EditAccumulator.EditType.Change, change._type);
            Assert.Equal(5, change._lineEditor);
            edits.UpdateState();
            Assert.False(edits.LineCountChanged);
        }

        [Fact]
        public void EditAccumulatorMovesLaterAddedLinesUpWhenAnEarlierAddedLineIsRemoved()
        {
            var edits = new EditAccumulator();
            edits.Add(EditAccumulator.EditType.Add, 2);
            edits.Add(EditAccumulator.EditType.Add, 5);
            edits.Add(EditAccumulator.EditType.Remove, 2);
            Assert.Equal(-1, edits.Edits[0]._a);
            Assert.Equal(4, edits.Edits[1]._a);
        }
    }
}
