namespace Jalvador.HMIComponents.Editor
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// One handle of the selection frame: the eight resize grippers and the move gripper. The
    /// editor's gripper templates show it as an image; a mouse press on it starts the resize (or
    /// move) mode in its Direction.
    /// </summary>
    public class Gripper : INotifyPropertyChanged
    {
        private Visibility _visibility = Visibility.Hidden;

        public Gripper(UIElements.IImageGObject image, Cursor cursor, Direction direction)
        {
            Image = image;
            Cursor = cursor;
            Direction = direction;
        }

        public UIElements.IImageGObject Image { get; private set; }

        public Cursor Cursor { get; private set; }

        /// <summary>
        /// The sides the gripper moves; Center for the move gripper.
        /// </summary>
        public Direction Direction { get; private set; }

        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                if (_visibility != value)
                {
                    _visibility = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("Visibility"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
