/*
 * Describes one HMI page through its file. Setting FileName derives the read-only Name and the
 * IsEncrypted flag and raises a change notification for each value that actually changes. The
 * static CreateEmptyTGD writes a new blank page file sized for a device screen.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Windows;
using Jalvador.TGDLib;

namespace Jalvador.HMIComponents
{
    [System.Diagnostics.DebuggerDisplay("HMIPage {Name}")]
    public class HMIPage : INotifyPropertyChanged
    {
        /// <summary>
        /// Checked with the one-argument EndsWith, which compares case-sensitively, so only this
        /// exact casing of the suffix marks a page as encrypted.
        /// </summary>
        public const string EncryptedPageFileExtension = "TGD$";
        public HMIPage() {}

        public object Owner
        {
            get { return _owner; }
            set
            {
                if (_owner != value)
                {
                    _owner = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                bool bNamePropertyChanged = false;
                if (_fileName != value)
                {
                    _fileName = value;
                    // Example: "Main.TGD$" gives Name "Main" and IsEncrypted true. A null or empty
                    // file name gives a null Name and IsEncrypted false.
                    string str = !String.IsNullOrEmpty(_fileName) ? System.IO.Path.GetFileNameWithoutExtension(_fileName) : null;
                    // Name is announced only when the derived name differs. Renaming "Main.TGD" to
                    // "Main.TGD$" changes FileName and IsEncrypted but not Name.
                    bNamePropertyChanged = str != _name;
                    _name = str;
                    NotifyPropertyChanged();
                    if (bNamePropertyChanged)
                    {
                        NotifyPropertyChanged("Name");
                    }
                    IsEncrypted = IsEncryptedFile(_fileName);
                }
            }
        }

        public string Name { get { return _name; } }

        public string TGTTemplate
        {
            get { return _template; }
            set
            {
                if (_template != value)
                {
                    _template = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool IsEncrypted
        {
            get { return _isEncrypted; } 
            private set
            {
                if (value != _isEncrypted)
                {
                    _isEncrypted = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Starts from an empty TGDData sized to the device screen and copies in only the
        /// properties whose default value is not null; a null list skips this step. Compatibility
        /// is set before saving so that the saved file carries it.
        /// </summary>
        public static void CreateEmptyTGD(string fileName, HMIDesign forDevice,
          IEnumerable<TGDLib.Property> propertyDefaultValues, Version compatibility)
        {
            var tgd = new TGDLib.TGDData();
            tgd.Size = forDevice.ScreenSize;

            if (propertyDefaultValues != null)
            {
                foreach (var property in propertyDefaultValues)
                {
                    if (property.DefaultValue != null)
                    {
                        ComponentDescriptor.SetProperty(tgd.Properties, property.Name, property.TypeName, property.DefaultValue);
                    }
                }
            }

            tgd.UpdateCompatibility(compatibility);

            tgd.Save(fileName, false, null);
        }

        private static bool IsEncryptedFile(string file)
        {
            return !String.IsNullOrEmpty(file) && file.EndsWith(EncryptedPageFileExtension);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion


        private object _owner;
        private string  _fileName;
        private string  _name;
        private string  _template;
        private bool _isEncrypted;
    }
}
