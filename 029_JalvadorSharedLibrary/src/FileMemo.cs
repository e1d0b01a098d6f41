/*
 * Remembers a file's name together with its creation and last-write times, so that repeated calls
 * to Update report whether the file looks changed since the last call. Update returns true for a
 * new name, a new write time or a new creation time, checked in that order, and false otherwise.
 */
using System;
using System.IO;


namespace Jalvador.SharedLibrary
{
    public class FileMemo
    {
        private string _fileName;
        private DateTime _timeCreated;
        private DateTime _timeWritten;

        public FileMemo()
        {}

        public FileMemo(string file)
        {
            Update(file);
        }

        public bool Update(string file)
        {
            // simple check
            if(file != _fileName)
            {
                _fileName = file;
                _timeCreated = File.GetCreationTime(file);
                _timeWritten = File.GetLastWriteTime(file);
                return true;
            }

            // might have changed
            DateTime timeWritten = File.GetLastWriteTime(file);
            if(timeWritten != this._timeWritten)
            {
                this._timeWritten = timeWritten;
                this._timeCreated = File.GetCreationTime(file);
                return true;
            }

            // maybe replace?
            DateTime timeCreated = File.GetCreationTime(file);
            if(timeCreated != this._timeCreated)
            {
                this._timeCreated = timeCreated;
                return true;
            }

            return false;
        }
    }
}
