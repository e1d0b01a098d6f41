/*
 * Dialog window showing the properties of a program, taken from a project item or, when no item is
 * given, from a remote state. Each exposed value reads from the item when one is present and
 * otherwise from the remote state. The remote state is the DataContext for the XAML bindings in
 * both cases.
 */
using System.Xaml;
using System.Windows;
using System.Windows.Controls;

using WpfAnimatedGif;

using Jalvador.MotionPerfect;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public partial class ProgramPropertiesWindow : Jalvador.Themes.TWindow , IHelp
    {
        IProjectItem _item;

        RemoteStateBase _remoteState;

        public string HelpKeyword
        {
            get
            {
                return "MotionPerfect";
            }
        }

        public string FriendlyTypeName
        {
            get
            {
                // With no item, the remote state must be non-null for its descriptor to be read.
                if (_item == null)
                {
                    return _remoteState.Descriptor.FriendlyName; 
                }
                else
                {
                    return _item.ItemType;
                }
            }
        }

        public ResourceKey IconKey
        {
            get
            {
                if (_item == null)
                {
                    return _remoteState.Descriptor.IconKey;
                }
                else
                {
                    return _item.Descriptor.IconKey; 
                }
            }
        }


        public bool IsEditableType
        {
            get
            {
                if (_item == null)
                {
                    return _remoteState.IsEditableType;
                }
                else
                {
                    return _item.IsEditableType;
                }
            }
        }


        public ProgramPropertiesWindow(RemoteStateBase rs, IProjectItem p)
        {
            _item = p;
            _remoteState = rs;
            // Bindings target the remote state even when an item is given.
            DataContext = rs;
            InitializeComponent();
        }
    }
}
