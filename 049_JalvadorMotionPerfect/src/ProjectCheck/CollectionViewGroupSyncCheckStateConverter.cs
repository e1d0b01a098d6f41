/*
 * Turns a grouped collection-view group into a bool for binding. The result is true only when
 * every ProgramCheckItem inside the group, at any nesting depth, is set to Proceed. Any value that
 * is not a group gives Binding.DoNothing, and ConvertBack never writes a value back.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.MotionPerfect.ProjectCheck
{
    public class CollectionViewGroupSyncCheckStateConverter : Singleton<CollectionViewGroupSyncCheckStateConverter>, IValueConverter
    {
        /// <summary>
        /// Walks the group's items and recurses into nested groups, stopping at the first failing
        /// entry. An empty collection returns true, and items that are neither a group nor a
        /// ProgramCheckItem are skipped.
        /// </summary>
        private bool AllItemsOK(ReadOnlyObservableCollection<object> items)
        {
            bool result = true;
            foreach (object item in items)
            {
                if (item is CollectionViewGroup)
                {
                    result = result && AllItemsOK((item as CollectionViewGroup).Items);

                    if (!result) 
                        return false;
                }

                if (item is ProgramCheckItem)
                {
                    ProgramCheckItem cs = item as ProgramCheckItem;
                    result = result && cs.Action == ProjectItemSyncAction.Proceed;

                    // An item inside a robot-programs group also needs its parent's
                    // RobotProjectNameAction to be Proceed, so a proceeding program under a parent
                    // set otherwise still makes the group false.
                    if (cs.Group != null && cs.Group is ItemGroupRobotPrograms)
                        result = result && (cs.Parent.RobotProjectNameAction == ProjectItemSyncAction.Proceed);
                }

                if (!result)
                    return false;
            }

            return true;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            CollectionViewGroup item = value as CollectionViewGroup;
            if (item != null)
            {
                return AllItemsOK(item.Items);
            }

            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
