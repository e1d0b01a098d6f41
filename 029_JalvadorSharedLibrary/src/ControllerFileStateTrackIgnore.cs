using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// While it lives, the item's file name stands in the controller's
    /// <see cref="IController.ControllerFileStateTrackerIgnoreList"/>; <see cref="Dispose"/> takes it out again.
    /// </summary>
    public class ControllerFileStateTrackIgnore : IDisposable
    {
        private IController _controller;
        private string _fileName;

        public ControllerFileStateTrackIgnore(IController controller, IProjectItem item)
        {
            _controller = controller ?? throw new ArgumentNullException(nameof(controller));
            // Upper-cased, as the transfer locks add their names, so that Add and Remove match one entry.
            _fileName = item?.ItemName?.ToUpperInvariant();
            if (!string.IsNullOrEmpty(_fileName))
            {
                _controller.ControllerFileStateTrackerIgnoreList?.Add(_fileName);
            }
        }

        public void Dispose()
        {
            if (!string.IsNullOrEmpty(_fileName))
            {
                _controller.ControllerFileStateTrackerIgnoreList?.Remove(_fileName);
            }
            _fileName = null;
        }
    }
}
