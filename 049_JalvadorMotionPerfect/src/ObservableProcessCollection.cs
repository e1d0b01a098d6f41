using System.Collections.ObjectModel;
using Jalvador.SharedLibrary;
using Jalvador.BaseLib;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System;
using System.Linq;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Maintains a collection of the IRunningProccess classes refer by a RemoteStateBase object
    /// </summary>
    public class ObservableProcessCollection : ObservableCollection<IRunningProcess>
    {
        private RemoteStateBase _rs;
        /// <summary>
        /// Value in milliseconds, 250 giving four updates per second.
        /// </summary>
        public const long CONTROLLER_TREE_UPDATE_MS = 250;

        /// <summary>
        /// Constructor, takes the remote state to observe.
        /// </summary>
        /// <param name="rs"></param>
        public ObservableProcessCollection( RemoteStateBase rs )
        {
            _rs = rs;
        }

        /// <summary>
        /// Attempt to update the contents of the collection using the RemoteStateBase object.
        /// New items will be added and items which have become dead will be removed.
        /// </summary>
        public void Update()
        {
            // Iterates over a snapshot because Remove changes the collection being enumerated.
            foreach( IRunningProcess proc in this.ToList() )
            {
                if( proc.IsDead )
                    Remove( proc );
            }

            // Dead processes reported by the controller are never added, so a dead entry cannot
            // reappear.
            foreach( IRunningProcess ip in _rs.Controller.EnumerateProcessesFor( _rs ) )
            {
                // Contains uses the element type's equality, so the controller must return the
                // same instances or equal ones to avoid duplicates.
                if( ! ip.IsDead && ! Contains( ip ) )
                    Add( ip );
            }
        }

        /// <summary>
        /// Static method to find any bindings to ObservableProcessCollection objects and
        /// update the contents of the running programs.
        /// </summary>
        /// <param name="tvi"></param>
        public static void UpdateRunningPrograms( ItemsControl tvi )
        {
            if( tvi != null )
            {
                foreach( object item in tvi.Items )
                {
                    // Containers exist only for generated items; ungenerated or virtualised items
                    // are skipped until they appear.
                    ItemsControl tviContainer = tvi.ItemContainerGenerator.ContainerFromItem( item ) as ItemsControl;
                    if( tviContainer != null )
                    {
                        ObservableProcessCollection d = tviContainer.ItemsSource as ObservableProcessCollection;
                        if( d != null )
                        {
                            d.Update();
                        }
                        else if(item is CollectionViewGroup)
                        {
                            // Grouped views hold their process lists one level down, so group
                            // containers are searched recursively.
                            UpdateRunningPrograms( tviContainer );
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// IValueConverter used with data binding which supplies an ObservableProcessCollection object
    /// refering to the RemoteStateBase object bound to the IValueConverter.
    /// </summary>
    public class ObservableProcessCollectionConverter : Singleton<ObservableProcessCollectionConverter>, IValueConverter
    {
        /// <summary>
        /// Accepts either a RemoteStateBase or a project item that carries one; anything else
        /// yields UnsetValue so the binding falls back.
        /// </summary>
        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            RemoteStateBase rsb = value as RemoteStateBase;
            if( rsb == null )
            {
                IProjectItem pi = value as IProjectItem;
                if( pi != null )
                    rsb = pi.RemoteState as RemoteStateBase;
            }
            if( rsb == null ) return DependencyProperty.UnsetValue;
            // A new collection is built on every conversion and filled immediately so the first
            // display is already populated.
            ObservableProcessCollection newOne = new ObservableProcessCollection( rsb );
            newOne.Update();
            return newOne;
        }

        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            return Binding.DoNothing;
        }
    }


    /// <summary>
    /// IValueConverter used in data binding to convert WorkHistoryEntry.Type value to 
    /// its icon — pack:// usage.
    /// </summary>
    [ValueConversion( typeof( WorkHistoryEntry.Type ), typeof( string ) )]
    class HistoryItemType2ImageConverter : IValueConverter
    {
        //
        // Pack URIs defining the icon paths.
        //
        private static string[] s_Images = 
        {
            "pack://application:,,,/MotionPerfect;component/Images/Connections_16.png",
            "pack://application:,,,/MotionPerfect;component/Images/ProjectFolder_16.png",
        };

        public object Convert( object value, Type targetType, object parameter,
                    System.Globalization.CultureInfo culture )
        {
            WorkHistoryEntry.Type type = (WorkHistoryEntry.Type)value;
            // Connection entries get the connection icon; every other type falls back to the
            // folder icon.
            return s_Images[type == WorkHistoryEntry.Type.DirectConnection ? 0 : 1];
        }

        public object ConvertBack( object value, Type targetType, object parameter,
                   System.Globalization.CultureInfo culture )
        {
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// IValueConverter used in data binding to convert a communications link type to its icon.
    /// </summary>
    [ValueConversion( typeof( Jalvador.SharedLibrary.XSD.commsLink_t ), typeof( string ) )]
    class CommIconConverter : IValueConverter
    {
        //
        // Pack URIs defining the icon paths.
        //
        private static string[] s_Images = 
        {
            "pack://application:,,,/MotionPerfect;component/Images/CommEthernet.png",
            "pack://application:,,,/MotionPerfect;component/Images/CommSerial.png",
            "pack://application:,,,/MotionPerfect;component/Images/CommUSB.png",
            "pack://application:,,,/MotionPerfect;component/Images/CommPCI.png",
        };

        public static CommIconConverter Instance = new CommIconConverter();

        public object Convert( object value, Type targetType, object parameter,
                    System.Globalization.CultureInfo culture )
        {
            Jalvador.SharedLibrary.XSD.commsLink_t link = (Jalvador.SharedLibrary.XSD.commsLink_t)value;
            // The enum value is used directly as the index, so the array order must match the enum
            // order and any value outside 0 to 3 throws IndexOutOfRangeException.
            return s_Images[(int)link];
        }

        public object ConvertBack( object value, Type targetType, object parameter,
                   System.Globalization.CultureInfo culture )
        {
            return Binding.DoNothing;
        }
    }
}
