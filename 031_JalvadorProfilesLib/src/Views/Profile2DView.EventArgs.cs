/*
 * Carries a location, its logical coordinates and a data context as read-only values for view
 * events; all three are set once in the constructor.
 */
using System.Windows;

namespace Jalvador.ProfilesLib.Views
{
    public class Profile2DViewEventArgs : System.EventArgs
    {
        public Point Location {get; private set;}
        public Point LogicalCoordinates { get; private set; }

        public object DataContext {get; private set;}

        public Profile2DViewEventArgs(Point location, Point logicalCoordinates, object dataContext)
        {
            this.Location = location;
            this.LogicalCoordinates = logicalCoordinates;
            this.DataContext = dataContext;
        }
    }
}
