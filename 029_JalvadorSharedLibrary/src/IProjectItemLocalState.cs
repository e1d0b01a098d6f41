/*
 * Exposes an item's local file location and path with change notification, plus calls to link an
 * external file, move it into the project, or reset.
 */
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    public interface IProjectItemLocalState : INotifyPropertyChanged
    {
        LocalFileLocation FileLocation
        {
            get;
        }

        string FilePathName
        {
            get;
        }

        void LinkToExternalFile(string file);
        void MoveToProject();

        void Reset();
    }
}
