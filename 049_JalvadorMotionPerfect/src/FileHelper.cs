namespace Jalvador.MotionPerfect
{
   using System.IO;

   /// <summary>
   /// File helpers of the package checks.
   /// </summary>
   public static class FileHelper
   {
      /// <summary>
      /// True when both files exist and hold the same bytes.
      /// </summary>
      public static bool CompareFiles(string file1, string file2)
      {
         var info1 = new FileInfo(file1);
         var info2 = new FileInfo(file2);
         if (!info1.Exists || !info2.Exists || info1.Length != info2.Length)
         {
            return false;
         }

         using (var stream1 = info1.OpenRead())
         using (var stream2 = info2.OpenRead())
         {
            int b1;
            do
            {
               b1 = stream1.ReadByte();
               if (b1 != stream2.ReadByte())
               {
                  return false;
               }
            }
            while (b1 != -1);
         }

         return true;
      }
   }
}
