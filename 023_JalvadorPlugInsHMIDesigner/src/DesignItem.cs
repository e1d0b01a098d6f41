using Jalvador.BaseLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// A design of the HMI designer: a project item holding pages, libraries and its Modbus model.
    /// Only the members that the compiling files call are here so far.
    /// </summary>
    public partial class DesignItem : NotifyPropertyChangedBase
    {
        private bool _contentModified;

        /// <summary>
        /// True once the design's content changed since it was last saved.
        /// </summary>
        public bool ContentModified
        {
            get { return _contentModified; }
        }

        /// <summary>
        /// Marks the design's content as changed, so it is saved again.
        /// </summary>
        public void SetContentModified()
        {
            if (!_contentModified)
            {
                _contentModified = true;
                NotifyPropertyChanged(nameof(ContentModified));
            }
        }
    }
}
