using System.IO;
using Jalvador.MotionPerfect;
using Xunit;

namespace MotionPerfect.Tests
{
    public class SolutionHistoryTests
    {
        [Fact]
        public void TheDefaultSolutionEntryIsLoadedBackFromTheSavedHistory()
        {
            string file = Path.Combine(Jalvador.AppFolders.s_AppDataAbsFolder, "Solutions.hry");
            byte[] userCopy = File.Exists(file) ? File.ReadAllBytes(file) : null;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                SolutionHistory saved = new SolutionHistory();
                saved.AddSolution(new SolutionHistoryItem(string.Empty));
                saved.Save();

                SolutionHistory loaded = new SolutionHistory();
                loaded.Load();

                Assert.True(Assert.Single(loaded.History).IsDefault);
            }
            finally
            {
                if (userCopy != null)
                    File.WriteAllBytes(file, userCopy);
                else
                    File.Delete(file);
            }
        }
    }
}
