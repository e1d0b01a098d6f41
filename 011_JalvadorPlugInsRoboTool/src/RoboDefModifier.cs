/*
 * Wraps a clone of a robot definition so a dialog can edit it without touching the original. It
 * keeps the clone's validity flags current as axis properties change. For each axis it computes
 * candidate controller axis numbers, each annotated with why it cannot be chosen. The constructor
 * clones, validates, subscribes to each axis's PropertyChanged and then builds AxesInUse from the
 * controller's static axis configuration. MCAxis changes recompute the messages in place, so bound
 * lists update through AxisWithMessage notifications. Conflicts are checked against every robot
 * definition in the shared context, with the clone standing in for the robot of the same index.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using Jalvador.BaseLib;
using TSL = Jalvador.SharedLibrary;
using RD = Jalvador.PlugIns.RoboTool.RoboData.RobotDef;
using AD = Jalvador.PlugIns.RoboTool.RoboData.RobotDef.AxisBase;
using Jalvador.PlugIns.RoboTool.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
   /// <summary>
   /// ロボ定義の生データを変更するためのオブジェクト。
   /// 変更を適用させる際には、修正後の生データを公開する。
   /// </summary>
   public class RoboDefModifier
   {
      /// <summary>
      /// Names may not contain single or double quotes; ValidateName rejects either.
      /// </summary>
      private static char[] s_InvalidNameSymbols = { '\'', '"' };
      public RoboDataService Container { get; private set; }
      public RD Target { get; private set; }

      /// <summary>
      /// The robot being edited, as the robot panels bind to it.
      /// </summary>
      public RD Robot { get { return Target; } }

      /// <summary>
      /// 各軸で使用されている軸番号を(コントローラから取得した軸数分)通知する。
      /// </summary>
      public AxisWithMessage[][] AxesInUse { get; private set; }
      /// <summary>
      /// Set while validity is being rechecked, so PropertyChanged events raised during that check
      /// do not start another check.
      /// </summary>
      private bool _inTargetCheckValidity = false;

      /// <summary>
      /// 初期値を与えるロボ定義の生データを指定して初期化する。
      /// </summary>
      public RoboDefModifier(RoboDataService container, RD target)
      {
         if( container == null)
         {
            throw new ArgumentNullException("container");
         }
         this.Container = container;
         if (target == null)
         {
            throw new ArgumentNullException("target");
         }

         // 元データを破壊することなく新しい値をセットするために、複写する。
         this.Target = target.Clone();

         // 外部で編集されたデータはHasErrorが正しくセットされていない場合があるので、
         // 最初に全データをチェックする。
         this.Target.CheckValidity();
         foreach (AD axis in this.Target.Axes)
         {
            // Each axis of the clone reports its changes here to drive revalidation and the in-use
            // messages.
            axis.PropertyChanged += OnAxisPropertyChanged;
         }

         // Runs after the clone exists because the messages compare against the clone's axes.
         InitAxesInUse();
      }

      private void InitAxesInUse()
      {
         // Candidates are MaxAxes numbers starting at FirstAssignableAxis; for example, first 1
         // and max 4 give 1, 2, 3, 4 for every axis.
         TSL.XSD.axesConfig_t config = ((TSL.XSD.baseController_t)MPSingletons.Controller.StaticData).Axes;
         int first = config.FirstAssignableAxis;
         int max = config.MaxAxes;
         int count = this.Target.Axes.Count;
         this.AxesInUse = new AxisWithMessage[count][];
         for (int i = 0; i < count; ++i)
         {
            int r = this.Target.Axes[i].MCAxis;
            AxisWithMessage[] a = this.AxesInUse[i] = new AxisWithMessage[max];
            int m;
            for (int j = 0; j < max; j++)
            {
               m = first + j;
               // Each axis gets its own array of new entries, so the same candidate number can
               // carry different messages for different axes.
               a[j] = new AxisWithMessage(m, GetAxisMessage(i, count, r, m));
            }
         }
      }

      /// <summary>
      /// Entries are reused and only their Message changes, so combo boxes already bound to these
      /// arrays see the update without new item sources.
      /// </summary>
      private void UpdateAxesInUse()
      {
         for (int i = 0, count = Target.Axes.Count; i < count; i++)
         {
            int r = this.Target.Axes[i].MCAxis;
            AxisWithMessage[] a = this.AxesInUse[i];
            int m;
            foreach (AxisWithMessage aa in a)
            {
               m = aa.Index;
               aa.Message = GetAxisMessage(i, count, r, m);
            }
         }
      }

      /// <summary>
      /// Returns null for a usable candidate. A candidate other than the axis's current number that
      /// any axis of any robot already uses is marked in use. Otherwise it is marked out of order
      /// if it is below the previous axis's number or above the next one's. Example: axes at 1, 3,
      /// 5, checking index 1 with candidate 6 gives out of order because the next axis uses 5,
      /// while candidate 5 gives in use.
      /// </summary>
      private string GetAxisMessage(int index, int count, int mcIndexMe, int mcIndexIt)
      {
         string msg = null;
         if (mcIndexIt != mcIndexMe && this.EnumAxesInUse.Any(x => x.MCAxis == mcIndexIt))
         {
            msg = Localizable.StrAlreadyInUse;
         }
         else if (index > 0 && this.Target.Axes[index - 1].MCAxis > mcIndexIt
            || index < count - 1 && this.Target.Axes[index + 1].MCAxis < mcIndexIt)
         {
            msg = Localizable.StrNotInAscendingOrder;
         }
         return msg;
      }

      private void OnAxisPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (_inTargetCheckValidity == false)
         {
            // The flag is released in finally, so an exception during validation cannot leave
            // rechecking switched off.
            try
            {
               _inTargetCheckValidity = true;
               RD.AxisBase robotAxis = sender as RD.AxisBase;
               if (robotAxis != null)
               {
                  bool oldHasError = robotAxis.HasError;
                  bool newHasError = !robotAxis.CheckValidity();
                  // The whole robot is rechecked only when this axis's error state flipped or now
                  // disagrees with the robot's flag, avoiding a full check on every change.
                  if( oldHasError != newHasError || newHasError != this.Target.HasError)
                  {
                     this.Target.CheckValidity();
                  }
               }
            }
            finally
            {
               _inTargetCheckValidity = false;
            }
         }
         // Sits outside the guard, so MCAxis changes refresh the messages even when raised during
         // a validity check.
         if (e.PropertyName == "MCAxis")
         {
            UpdateAxesInUse();
         }
      }

      public IEnumerable<RD.AxisBase> EnumAxesInUse
      {
         get
         {
            foreach (RD r in this.Target.Context.RobotDefs)
            {
               // The context's own entry for this robot is replaced by the clone, so conflicts
               // reflect unsaved edits rather than stored values.
               RD ro = r.Index == this.Target.Index ? this.Target : r;
               foreach (AD a in ro.Axes)
               {
                  yield return a;
               }
            }
         }
      }

      public IEnumerable<RD> Robots
      {
         get
         {
            // Same substitution as EnumAxesInUse, yielding robots in the context's order.
            foreach (RD r in this.Target.Context.RobotDefs)
            {
               if (r.Index == this.Target.Index)
               {
                  yield return this.Target;
               }
               else
               {
                  yield return r;
               }
            }
         }

      }

      /// <summary>
      /// ロボ定義で使われる名前の検証を行う。
      /// </summary>
      /// <returns>無効である場合、理由文字列を返す。正常の場合は、null。</returns>
      public static string ValidateName(string name, IEnumerable<string> existingNames, bool ignoreCase, bool allowEmpty)
      {
         // With allowEmpty true, null or empty names return null at once, but whitespace-only
         // names still go through the quote and duplicate checks.
         if (allowEmpty == false && string.IsNullOrWhiteSpace(name))
         {
            return TSL.Properties.Localizable.ErrEmptyName;
         }
         if (!string.IsNullOrEmpty(name))
         {
            foreach (char c in s_InvalidNameSymbols)
            {
               if (name.IndexOf(c) >= 0)
               {
                  return TSL.Properties.Localizable.StrNameContainsInvalidCharacters;
               }
            }
            // Names compare ordinally and ignore case only when ignoreCase is set, so "Arm"
            // matches "ARM" only then; a null list skips this check.
            if (existingNames != null && existingNames.Any(x => string.Compare(x, name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) == 0))
            {
               return TSL.Properties.Localizable.StrNameAlreadyExists;
            }
         }
         return null;
      }

      [System.Diagnostics.DebuggerDisplay("{Index},{Message}")]
      public class AxisWithMessage : NotifyPropertyChangedBase
      {
         private string _message;

         public int Index { get; private set; }

         public string Message
         {
            get { return _message; }
            set
            {
               if (_message != value)
               {
                  _message = value;
                  NotifyPropertyChanged("Message");
               }
            }
         }

         public AxisWithMessage(int index, string message)
         {
            Index = index;
            // Sets the field directly so construction raises no notification.
            _message = message;
         }
      }

   }
}
