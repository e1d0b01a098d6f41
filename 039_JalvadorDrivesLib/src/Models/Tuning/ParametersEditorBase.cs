using System;
using Jalvador.BaseLib;

namespace Jalvador.DrivesLib.Models.Tuning
{
    /// <summary>
    /// Base of the editors of one tuning block (or a group of blocks): its key among the blocks, its shown name,
    /// whether it may be edited, and the reading and writing of its parameters.
    /// </summary>
    public abstract class ParametersEditorBase : NotifyPropertyChangedBase, IDisposable
    {
        private bool _readOnly;

        protected ParametersEditorBase(string key, string name)
        {
            Key = key;
            Name = name;
        }

        /// <summary>
        /// The block's key (ManualTuninigSupportedBlocks), not shown.
        /// </summary>
        public string Key { get; }

        public string Name { get; }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set
            {
                if (_readOnly != value)
                {
                    _readOnly = value;
                    OnReadOnlyChanged();
                    NotifyPropertyChanged("ReadOnly");
                }
            }
        }

        /// <summary>
        /// Called when ReadOnly changes, before the change is announced.
        /// </summary>
        protected virtual void OnReadOnlyChanged()
        {
        }

        /// <summary>
        /// Reads the editor's parameters from the drive.
        /// </summary>
        public abstract void LoadParameters();

        /// <summary>
        /// Writes the editor's parameters to the drive; editors whose parameters are written one by one as they
        /// are edited keep this.
        /// </summary>
        public virtual void SaveParameters()
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
