/*
 * Code-behind for the dialog that edits one robot definition. The constructor wraps the definition
 * in a RoboDefModifier, revalidates the clone on each of its property changes, and uses the
 * modifier as data context. The hosted panel is chosen by a template selector from the clone's
 * runtime type. Once the panel holder loads, any saved UI memo for that robot index is restored,
 * and OK is enabled only while the panel reports no error and the robot has none. OK closes with a
 * true result only after a final validity check. Closing stores the panel's UI state per robot
 * index in a static array shared by all instances.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Jalvador.SharedLibrary;
using Jalvador.BaseLib;
using C = Jalvador.CommunicationsLibrary.robo_data;
using RD = Jalvador.PlugIns.RoboTool.RoboData.RobotDef;
using AD = Jalvador.PlugIns.RoboTool.RoboData.RobotDef.AxisBase;
using System.ComponentModel;
namespace Jalvador.PlugIns.RoboTool
{
	partial class RobotPropertyWindow
   {
      private static Type _MyType = typeof(RobotPropertyWindow);

      // NOTE: 変更の必要があるとき、Localizable.designerファイルのStrRobotType_xxxの
      //    自動生成処理をEnumRobotTypePrefixを考慮するように変更すべし。
      public static string EnumRobotTypePrefix = "StrRobotType_";
      /// <summary>
      /// The selector looks up a DataTemplate whose resource key is the clone's runtime type, so
      /// each robot class needs its own keyed template; a null item falls back to the RobotDef key.
      /// </summary>
      public static DataTemplateSelector TemplateSelector = new MyTemplateSelector();

      private class MyTemplateSelector : DataTemplateSelector
      {
         public override DataTemplate SelectTemplate(object item, DependencyObject container)
         {
            var fe = container as FrameworkElement;
            if (fe == null)
            {
               return null;
            }

            // とりあえずRobotDefをデフォルトとして、SelectTemplateを実行する。

            // 実際のタイプにテンプレートが存在すればそれを使用するようなリソース命名規則にすること。
            Type displayType = item != null ? ((RoboDefModifier)item).Target.GetType() : typeof(RD);

            return fe.TryFindResource(displayType) as DataTemplate;
         }
      }

		#region Private Member

		private bool _inValidityCheck = false;
		/// <summary>
		/// One slot per robot index, static so memos outlive the window and are restored the next
		/// time the same robot is opened.
		/// </summary>
		private static object[] s_uiMemo = new object[RoboData.MaxRobots];
		internal RD Result
		{
			get { return (this.DataContext as RoboDefModifier).Target; }
		}


		public RobotPropertyWindow(RoboDataService container, RoboData.RobotDef data)
      {
         #region 
         RoboDefModifier dataModifier = new RoboDefModifier(container, data);
         RD rd = dataModifier.Target;
         // The flag stops PropertyChanged events raised inside CheckValidity from starting a
         // nested check.
         rd.PropertyChanged += (s, e) =>
         {
            if (_inValidityCheck == false)
            {
               try
               {
                  _inValidityCheck = true;
                  RD rr = s as RD;
                  rr.CheckValidity();

               }
               finally
               {
                  _inValidityCheck = false;
               }
            }
         };
         #endregion
         // Set before InitializeComponent so XAML bindings find the modifier when they are first
         // created.
         this.DataContext = dataModifier;
         InitializeComponent();

         // 初期状態ではOKを無効にする。
         __btnOK.IsEnabled = false;
         __PanelHolder.Loaded += (s, e) =>
         {
            RoboDefModifier model = this.GetDataContext<RoboDefModifier>();
            // Restores only when a memo exists for this robot's index; the panel itself ignores a
            // memo of the wrong type.
            if (model != null && s_uiMemo[model.Target.Index] != null )
            {
               IRobotPanel IRP = this.GetHostedPanel();
               if (IRP != null )
               {
                  IRP.RestoreUIMemo(s_uiMemo[model.Target.Index]);
               }
            }

            // HostedPanelの変更時
            MultiBinding mb = new MultiBinding() { Converter = BooleanMultiConverter.NORConverter };
            mb.Bindings.Add(new Binding("Error")
            {
               Source = this.GetHostedPanel() as DependencyObject,
               Mode = BindingMode.OneWay,
               Converter = new NullOrEmptyStringToBoolConverter() { MapNullOrEmptyTo = false }
            });
            mb.Bindings.Add(new Binding("DataContext.Target.HasError")
            {
               Source = this,
               Mode = BindingMode.OneWay,
            });
            BindingOperations.SetBinding(__btnOK, IsEnabledProperty, mb);
         };
      }

      private IRobotPanel GetHostedPanel()
      {
         // Walks the holder's visual tree and stops at the first element implementing IRobotPanel,
         // giving null if none is present yet.
         return this.__PanelHolder.FindVisualChild(
            (obj, level) => obj is IRobotPanel
               ? UIExtensions.TraverseTree.StopTraverse
               : UIExtensions.TraverseTree.ContinueChildren)
            as IRobotPanel;
      }


      private void OK_Click(object sender, RoutedEventArgs e)
      {
         IRobotPanel panel = GetHostedPanel();
         if (panel != null)
         {
            // Validation is repeated here so a click cannot accept a definition whose flags went
            // stale; on failure the dialog stays open.
            if (panel.Result.Target.CheckValidity())
            {
               this.DialogResult = true;
               this.Close();
            }
         }
      }

      protected override void OnClosing(CancelEventArgs e)
      {
         // 今表示されているUIの状態を記憶させる。
         RoboDefModifier model = this.GetDataContext<RoboDefModifier>();
         if (model != null)
         {
            IRobotPanel Irp = GetHostedPanel();
            if (Irp != null)
            {
               // Overwrites any earlier memo for this robot index, whatever the dialog result.
               s_uiMemo[model.Target.Index] = Irp.StoreUIMemo();
            }
         }
         base.OnClosing(e);
      }
      #endregion
   }
}
