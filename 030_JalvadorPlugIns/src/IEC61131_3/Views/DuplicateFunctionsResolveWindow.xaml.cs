/*
 * Shows a tree of program names that occur in more than one IEC container and lets the user settle
 * each clash by renaming or deleting the program in one container at a time. The constructor wraps
 * each dictionary entry into a private DuplicateFunction item and binds the collection to the
 * tree. That item holds the name and an observable list of the containers that still hold it. The
 * Rename and Delete command handlers find the clicked item through the tree's visual parents and
 * act on the clicked container. They drop that container from the item's list and remove the item
 * once a single container remains. When no clashes are left, or Close is clicked, the dialog
 * closes with a true result.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Pelrorix.Windows.Controls;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
   public partial class DuplicateFunctionsResolveWindow : TWindow
   {
      /// <summary>
      /// One name shared by several containers; the tree binds to Name and Containers, and
      /// SelectedContainer holds the container picked by the latest command.
      /// </summary>
      private class DuplicateFunction : BaseLib.NotifyPropertyChangedBase
      {
         private string _name;
         public string Name
         {
            get => _name;
            set
            {
               if (_name != value)
               {
                  _name = value;
                  NotifyPropertyChanged(nameof(Name));
               }
            }
         }

         /// <summary>
         /// Observable so the tree drops a container's row as soon as Rename or Delete removes it
         /// from this list.
         /// </summary>
         private ObservableCollectionEx<IECContainer> _containers;
         public IEnumerable<IECContainer> Containers => _containers;
         public IECContainer SelectedContainer { get; set; }

         public DuplicateFunction(string name, IEnumerable<IECContainer> containers)
         {
            Name = name;
            _containers = containers.ToObservableCollectionEx();
         }

         /// <summary>
         /// A clash counts as resolved only when exactly one container is left, e.g. three
         /// containers need two renames or deletes; zero does not count.
         /// </summary>
         internal bool CheckIsResolved()
         {
            return _containers.Count == 1;
         }

         /// <summary>
         /// Renames the first program in the container whose ItemName equals Name, then takes the
         /// container out of the list, since it no longer shares that name.
         /// </summary>
         internal void Rename(IECContainer container, string newName)
         {
            var program = container.Programs.FirstOrDefault((pr) => pr.ItemName == Name);
            program.Rename(newName);
            _containers.Remove(container);
         }

         /// <summary>
         /// Same lookup as Rename, but the program is deleted from the container before the
         /// container leaves the list.
         /// </summary>
         internal void Delete(IECContainer container)
         {
            var program = container.Programs.FirstOrDefault((pr) => pr.ItemName == Name);
            container.DeleteProgram(program);
            _containers.Remove(container);
         }
      }

      /// <summary>
      /// Pending clashes, bound as the tree's data context; items leave it through
      /// CheckAndDeleteDuplicateFunction.
      /// </summary>
      private ObservableCollection<DuplicateFunction> _duplicateFunctions;

      public DuplicateFunctionsResolveWindow(Dictionary<string, List<IECContainer>> duplicateFunc)
      {
         InitializeComponent();

         // Each key becomes an item name and its list the containers, e.g. a key "Main" with
         // containers A and B gives one item with two rows.
         _duplicateFunctions = duplicateFunc.Select
         (
            func => new DuplicateFunction(func.Key, func.Value)
         ).ToObservableCollectionEx();

         __treeMain.DataContext = _duplicateFunctions;
      }

      /// <summary>
      /// Removes the item from the tree once it is down to one container; called after every Rename
      /// or Delete command, whether or not the user went through with it.
      /// </summary>
      void CheckAndDeleteDuplicateFunction(DuplicateFunction duplicateFunc)
      {
         if (duplicateFunc.CheckIsResolved())
         {
            _duplicateFunctions.Remove(duplicateFunc);
         }
      }

      public static RoutedUICommand Cmd_Rename = new RoutedUICommand(SharedLibrary.Properties.Localizable.CmdRename, nameof(Cmd_Rename), typeof(DuplicateFunctionsResolveWindow));

      private void Cmd_Rename_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         e.CanExecute = true;
      }

      private void Cmd_Rename_Execute(object sender, ExecutedRoutedEventArgs e)
      {
         // The command source sits inside a container row: its outermost TreeViewItem parent
         // carries the DuplicateFunction, while the source's own DataContext is the container.
         DuplicateFunction duplicateFunc = (e.OriginalSource as FrameworkElement).GetOutmostVisualParent<TreeViewItem>()?.DataContext as DuplicateFunction;
         duplicateFunc.SelectedContainer = (e.OriginalSource as FrameworkElement)?.DataContext as IECContainer;
         if (duplicateFunc != null && duplicateFunc.SelectedContainer != null)
         {
            // The validator handed to the rename dialog asks IECNameGenerator about the proposed
            // name within the selected container; a non-empty message is shown as a tooltip and
            // rejects the name.
            string newName = RenameDlg.ShowRenameDlg(sender as FrameworkElement,
                                                     duplicateFunc.Name,
                                                     (s, n) =>
                                                     {
                                                        string msg;
                                                        var iecNameGenerator = ServiceManager.GetService<IECNameGenerator>();
                                                        msg = iecNameGenerator.ValidateNewProgramOrTypeName(n, duplicateFunc.SelectedContainer);

                                                        if (!string.IsNullOrEmpty(msg))
                                                        {
                                                           s.ShowNameProblemTooltip(msg);
                                                           return false;
                                                        }
                                                        return true;
                                                     });
            // Only a changed name counts as a rename; returning the same name leaves the container
            // in the list.
            if (duplicateFunc.Name != newName)
            {
               duplicateFunc.Rename(duplicateFunc.SelectedContainer, newName);
            }
         }
         CheckAndDeleteDuplicateFunction(duplicateFunc);
         // Once every clash is gone the dialog closes itself with a true result.
         if (_duplicateFunctions.Any() == false)
         {
            DialogResult = true;
            this.Close();
         }
      }

      public static RoutedUICommand Cmd_Delete = new RoutedUICommand(SharedLibrary.Properties.Localizable.CmdDelete, nameof(Cmd_Delete), typeof(DuplicateFunctionsResolveWindow));

      private void Cmd_Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         e.CanExecute = true;
      }

      private void Cmd_Delete_Execute(object sender, ExecutedRoutedEventArgs e)
      {
         DuplicateFunction duplicateFunc = (e.OriginalSource as FrameworkElement).GetOutmostVisualParent<TreeViewItem>()?.DataContext as DuplicateFunction;
         duplicateFunc.SelectedContainer = (e.OriginalSource as FrameworkElement)?.DataContext as IECContainer;
         // The program is deleted only after the user confirms with OK in the warning box, which
         // names both the program and the container.
         if (duplicateFunc != null && duplicateFunc.SelectedContainer != null &&
            MPMessageBox.Show(MPMessageBox.Outlook.Warning,
                              this,
                              Properties.Localizable.StrDeleteFunction,
                              string.Format(Properties.Localizable.StrAreYouSureYouWantToDeleteProgram_0_From_1_, duplicateFunc.Name, duplicateFunc.SelectedContainer.DisplayName),
                               TaskDialogButton.OKCancel) == TaskDialogResult.OK)
         {
            duplicateFunc.Delete(duplicateFunc.SelectedContainer);
         }

         CheckAndDeleteDuplicateFunction(duplicateFunc);
         if (_duplicateFunctions.Any() == false)
         {
            DialogResult = true;
            this.Close();
         }
      }

      /// <summary>
      /// Close returns true even when clashes remain in the tree.
      /// </summary>
      private void ButtonClose_Click(object sender, RoutedEventArgs e)
      {
         DialogResult = true;
         this.Close();
      }
   }
}
