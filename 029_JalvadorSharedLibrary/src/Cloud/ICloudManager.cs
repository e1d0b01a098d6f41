/*
 * A named provider that answers true or false for whether a given path, file or folder meets its
 * conditions.
 */
namespace Jalvador.SharedLibrary.Cloud
{
  public interface ICloudManager
  {
    string Name { get; }
    bool IsPathInSyncFolder(string path);
    bool IsFileInSyncFolder(string filePathName);
    bool IsFileLocalPresented(string filePathName);
    bool IsFolderLocalPresented(string path);
  }
}
