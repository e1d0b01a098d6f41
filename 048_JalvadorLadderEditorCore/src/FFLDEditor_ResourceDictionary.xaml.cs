using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TCD = Jalvador.SharedLibrary.RenameDlg;
using Jalvador.LadderEditorCore.Properties;
using Jalvador.SharedLibrary;
using Jalvador.CustomControlsLib.ViewModels;
using Jalvador.CustomControlsLib;
using Jalvador.LadderEditorCore.Models;
using Jalvador.LadderEditorCore.Interfaces;

namespace Jalvador.LadderEditorCore
{
    public partial class FFLDEditor_ResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// Each thread builds its own dictionary the first time it reads Instance, so no single
        /// dictionary object is shared between threads.
        /// </summary>
        [ThreadStatic]
        private static FFLDEditor_ResourceDictionary _instance;

        // this instance accessable from each thread
        public static FFLDEditor_ResourceDictionary Instance => _instance ?? (_instance = new FFLDEditor_ResourceDictionary());

        public FFLDEditor_ResourceDictionary()
        {
            InitializeComponent();
        }

        private void IsExpanded_Click(object sender, RoutedEventArgs e)
        {
            // Toggles expansion only when a Button bound to a NetworkView is clicked; any other
            // sender is ignored.
            if (sender is Button button && button.DataContext is NetworkView networkView)
            {
                networkView.IsExpanded = !networkView.IsExpanded;
            }
        }

        private void OnNetworkName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button double-click starts a rename.
            if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 2)
            {
                NetworkView target = sender.GetDataContext<NetworkView>();
                RenameNetwork(target, sender);
            }
        }

        private void Rename_Click(object sender, RoutedEventArgs e)
        {
            NetworkView target = sender.GetDataContext<NetworkView>();
            RenameNetwork(target, sender);
        }

        void RenameNetwork(NetworkView target, object sender)
        {
            if (target == null || !target.ProgramView.IsEditable)
                return;

            // The validator accepts an empty name and otherwise rejects any name another network
            // in the same program already uses.
            string networkName = TCD.ShowRenameDlg(sender as FrameworkElement, target.NetworkName, (s, n) =>
            {
                ProgramView pv = target.ProgramView;
                if (string.IsNullOrEmpty(n))
                    return true;
                return !pv.HasNetworkWithSameName(n);

            }, null);

            target.ProgramView.Editor.ChangeNetwork(target.Network, networkName, target.Network.Comment, target.Network.Pragma);
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            NetworkView networkView = (sender as Button)?.DataContext as NetworkView;
            if (networkView == null)
                return;

            // The network is removed by its Order position, not by object reference.
            networkView.ProgramView.Editor.RemoveNetwork(networkView.Network.Order);
        }

        private void Add_PragmaClick(object sender, RoutedEventArgs e)
        {
            NetworkView target = sender.GetDataContext<NetworkView>();
            AddPragma(target, sender);
        }

        void AddPragma(NetworkView target, object sender)
        {
            if (target == null || !target.ProgramView.IsEditable)
                return;

            // Configures a single-line string editor: the height is fixed at 20 and Return is not
            // accepted.
            ValueModel raw = new ValueModel(target.Network.Pragma, typeof(string), true)
            {
                StringAreaSettings = new StringAreaSettings()
                {
                    MinHeight = 20,
                    MaxHeight = 20,
                    AcceptsReturn = false
                }
            };

            var popup = new ValueEditorPopup(Localizable.StrSetPragma, raw,
                                             model =>
                                             {
                                                 target.ProgramView.Editor.ChangeNetwork(target.Network, target.NetworkName, target.Network.Comment, model.RawValue);
                                             })
            {
                Placement = PlacementMode.Mouse,
                PlacementTarget = sender as UIElement,
                IsOpen = true,
            };
        }

        private void Grid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void TextBlock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            if (textBlock == null)
                return;

            NetworkView target = textBlock.DataContext as NetworkView;
            if (target == null || !target.ProgramView.IsEditable)
                return;

            // The comment editor opens on a left double-click, and only after the editability
            // check has passed.
            if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 2)
            {
                ValueModel model = new ValueModel(target.Network.Comment, typeof(string), true);
                var popup = new ValueEditorPopup(Localizable.StrSetComment, model,
                                                 valueModel =>
                                                 {
                                                     target.ProgramView.Editor.ChangeNetwork(target.Network, target.NetworkName, valueModel.RawValue, target.Network.Pragma);
                                                 })
                {
                    Placement = PlacementMode.Mouse,
                    PlacementTarget = textBlock,
                    IsOpen = true,
                };
            }
        }

        private void Add_Network(object sender, RoutedEventArgs e)
        {
            NetworkView target = (sender as FrameworkElement)?.DataContext as NetworkView;
            // With no NetworkView in context, the sender is taken to be bound to a ProgramView, so
            // the add request carries no network.
            if (target == null)
            {
                ProgramView programView = (sender as FrameworkElement)?.DataContext as ProgramView;
                AddCellArgs addCellArgs = new AddCellArgs { Mask = AddElementMask.Network };
                programView.Editor.RaiseCellAddButtonClicked(null, addCellArgs);
            }
            else
            {
                // A network-level button includes its network in the add request.
                AddCellArgs addCellArgs = new AddCellArgs { Network = target.Network, Mask = AddElementMask.Network };
                target.ProgramView.Editor.RaiseCellAddButtonClicked(null, addCellArgs);
            }
        }

        private void OnContactTypeSelect_Click(object sender, RoutedEventArgs e)
        {
            ContactView contactView = sender.GetDataContext<ContactView>();
            if (contactView == null)
                return;

            if (sender is FrameworkElement fe)
            {
                // The clicked element's Tag holds the ContactType to apply.
                ContactType type = (ContactType)fe.Tag;
                contactView.Contact.ContactType = type;
            }
        }

        private void OnCoilTypeSelect_Click( object sender, RoutedEventArgs e )
        {
            CoilView coilView = sender.GetDataContext<CoilView>();
            if (coilView == null)
                return;

            if (sender is FrameworkElement fe)
            {
                // Same as for contacts: the Tag holds the CoilType.
                CoilType type = (CoilType)fe.Tag;
                coilView.Coil.CoilType = type;
            }
        }

        private void OnPragmaText_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 2)
            {
                NetworkView target = sender.GetDataContext<NetworkView>();
                AddPragma(target, sender);
            }
        }
    }
}
