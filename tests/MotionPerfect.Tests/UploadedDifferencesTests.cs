using System.IO;
using System.Linq;
using Jalvador.MotionPerfect.ProjectCheck;
using Jalvador.SharedLibrary;
using Xunit;

namespace MotionPerfect.Tests
{
    /// <summary>
    /// After an upload the project's copy of a program is compared with the controller's copy
    /// (UploadedDifferencesWindow); resolving every difference must give the controller's text.
    /// </summary>
    public class UploadedDifferencesTests
    {
        private static FileMismatch Compare(string projectText, string controllerText)
        {
            string projectFile = Path.GetTempFileName();
            string controllerFile = Path.GetTempFileName();
            try
            {
                File.WriteAllText(projectFile, projectText);
                File.WriteAllText(controllerFile, controllerText);
                return new FileMismatch(projectFile, controllerFile, new TokenTable());
            }
            finally
            {
                File.Delete(projectFile);
                File.Delete(controllerFile);
            }
        }

        [Fact]
        public void ResolvingCaseSpacingAndEndOfFileGivesTheControllerText()
        {
            const string controllerText = "BASE(0)\r\nMOVE(100)\r\nPRINT x\r\n\r\n";
            FileMismatch mi = Compare("base(0)\r\nmove(100)  \r\nprint  x\r\n", controllerText);

            // one difference per word that changed case, one for the spacing, one at the end
            Assert.Equal(5, mi.DifferenceCount);
            foreach (Difference d in mi.Differences)
                d.Resolve();

            Assert.Equal(controllerText, mi.Document.Text);
        }

        [Fact]
        public void AChangedLineIsReplacedByTheControllerLineAndTheRestStaysAligned()
        {
            FileMismatch mi = Compare("a = 1\r\nb = 2\r\nc = 3\r\n", "a = 1\r\nb = 7\r\nc = 3\r\n");

            Assert.Equal(1, mi.DifferenceCount);
            mi.Differences.Single().Resolve();

            Assert.Equal("a = 1\r\nb = 7\r\nc = 3\r\n", mi.Document.Text);
        }

        [Fact]
        public void ResolvingAgainAfterAFailedResolveWasRolledBackGivesTheControllerText()
        {
            const string controllerText = "BASE(0)\r\nMOVE(100)\r\nPRINT x\r\n\r\n";
            FileMismatch mi = Compare("base(0)\r\nmove(100)  \r\nprint  x\r\n", controllerText);
            // a failed resolve is undone and its flags reset (ProgramUploadCheck.Resolve)
            mi.Document.UndoStack.StartUndoGroup(mi);
            foreach (Difference d in mi.Differences)
                d.Resolve();
            mi.Document.UndoStack.EndUndoGroup();
            mi.Document.UndoStack.Undo();
            foreach (Difference d in mi.Differences)
                d.IsResolved = false;

            foreach (Difference d in mi.Differences)
                d.Resolve();

            Assert.Equal(controllerText, mi.Document.Text);
        }
    }
}
