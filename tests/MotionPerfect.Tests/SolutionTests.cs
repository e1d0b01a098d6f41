using System.IO;
using Jalvador.MotionPerfect;
using Xunit;

namespace MotionPerfect.Tests
{
    public class SolutionTests
    {
        [Fact]
        public void TheDefaultSolutionIsLoadedBackFromWhereSaveWritesIt()
        {
            string file = Solution.s_DefaultSolutionAbsPath;
            byte[] userCopy = File.Exists(file) ? File.ReadAllBytes(file) : null;
            Solution solution = new Solution();
            try
            {
                // a solution without a file of its own is saved as the default one (as on closing)
                solution.Save();
                Assert.True(File.Exists(file));
                solution.Reset();

                // as AppSolution.LoadDefaultSolution asks for it on the next start
                solution.LoadFromFile(string.Empty);

                Assert.Equal(file, solution.FileName);
                Assert.False(solution.IsSolution);
            }
            finally
            {
                solution.Dispose();
                if (userCopy != null)
                    File.WriteAllBytes(file, userCopy);
                else
                    File.Delete(file);
            }
        }
    }
}
