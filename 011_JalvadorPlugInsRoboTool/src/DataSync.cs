/*
 * Builds the list of entities that may differ between controller data and program data, and holds
 * the choice of what to do with each one. Compare first copies the attachment state of each object
 * frame from the controller onto the program data. It then asks the controller data for a diff
 * against the program across all options. Finally it creates one SyncItem per data category, in a
 * fixed order: GTAs, tools, robot frames, object frames, collision objects. Each item records
 * which side has data and whether the diff flagged it; flagged items start without an action and
 * must be resolved, while unflagged ones start as DoNothing.
 */
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.PlugIns.RoboTool
  {
    class DataSync
      {
        /// <summary>
        /// Each item represents an entity that might be synchronized
        /// between the controller and this program.
        /// </summary>
        public class SyncItem : BaseLib.NotifyPropertyChangedBase
          {
            /// <summary>
            /// Choice made for one item. Undefined (0) means nothing has been chosen yet, and both
            /// HasAction and the dialog's enable check treat it as unresolved.
            /// </summary>
            public enum Action
              {
                Undefined = 0,
                DoNothing = 1,
                CopyToController = 2,
                CopyToProgram = 3,
                Remove = 4,
              }

            #region Fields

            private Action _action;
            private string _name;
            private RoboData.Options _dataMember;
            private bool _onController;
            private bool _inProgram;

            #endregion

            #region Public properties

            /// <summary>
            /// Raises a change notification only when the value really changes, so bindings update
            /// while repeated assignments of the same action stay silent.
            /// </summary>
            public Action SelectedAction
              {
                get
                  {
                    return _action;
                  }
                set
                  {
                    if (_action != value)
                      {
                        _action = value;

                        NotifyPropertyChanged("SelectedAction");
                      }
                  }
              }

            /// <summary>
            /// True once any action other than Undefined is set; DoNothing counts as a chosen
            /// action here.
            /// </summary>
            public bool HasAction
              {
                get
                  {
                    return _action != Action.Undefined;
                  }
              }

            public bool IsOnController
              {
                get
                  {
                    return _onController;
                  }
              }

            public bool IsInProgram
              {
                get
                  {
                    return _inProgram;
                  }
              }

            /// <summary>
            /// True only when the entity has data on both the controller and the program side.
            /// </summary>
            public bool IsBothSides
              {
                get
                  {
                    return _onController && _inProgram;
                  }
              }

            /// <summary>
            /// Set once by the constructor from the diff flag and read-only afterwards; it decides
            /// whether the user must pick an action for this item.
            /// </summary>
            public bool NeedsResolve
              {
                get;
                private set;
              }

            public string Name
              {
                get
                  {
                    return _name;
                  }
              }

            public RoboData.Options DataMember
              {
                get
                  {
                    return _dataMember;
                  }
              }

            #endregion

            #region Construction

            public SyncItem(string name, RoboData.Options dataMember, bool onController, bool inProgram, bool needsResolve)
              {
                // Assigned through the property so that a notification is raised. An item flagged
                // as different starts Undefined and so blocks synchronizing until a choice is
                // made; for example, needsResolve false gives DoNothing.
                SelectedAction = needsResolve ? Action.Undefined : Action.DoNothing;
                _name = name;
                _onController = onController;
                _inProgram = inProgram;
                _dataMember = dataMember;
                NeedsResolve = needsResolve;
              }

            #endregion
          }

        #region Compare

        /// <summary>
        /// Returns exactly five items, one per data category, which matches the initial capacity.
        /// Each item carries its localized display name, the option flag it stands for, the HasData
        /// result for both sides and the diff flag for that category.
        /// </summary>
        public static List<SyncItem> Compare(RoboData programData, RoboData controllerData)
          {
            var syncItems = new List<SyncItem>(5);

            // The loop runs over the program's frame count and indexes the controller's array with
            // the same index, so the controller must have at least as many object frames. Because
            // of this copy, the diff below sees the controller's attachment state on both sides.
            for (int i = 0; i < programData.ObjectFrames.Length; i++)
                programData.ObjectFrames[i].IsAttached = controllerData.ObjectFrames[i].IsAttached;

            // Diff is called on the controller data with the program data, and the returned flag
            // set is tested with HasFlag for each category below.
            RoboData.Options diff = controllerData.Diff(programData, RoboData.Options.All);

            syncItems.Add(new SyncItem(Properties.Localizable.StrGTAs,
                                                     RoboData.Options.GTAs,
                                                     controllerData.HasData(RoboData.Options.GTAs),
                                                     programData.HasData(RoboData.Options.GTAs),
                                                     diff.HasFlag(RoboData.Options.GTAs)));

            syncItems.Add(new SyncItem(Properties.Localizable.StrRobotTools,
                                                     RoboData.Options.Tools,
                                                     controllerData.HasData(RoboData.Options.Tools),
                                                     programData.HasData(RoboData.Options.Tools),
                                                     diff.HasFlag(RoboData.Options.Tools)));

            syncItems.Add(new SyncItem(Properties.Localizable.StrRobotFrames,
                                                     RoboData.Options.RobotFrames,
                                                     controllerData.HasData(RoboData.Options.RobotFrames),
                                                     programData.HasData(RoboData.Options.RobotFrames),
                                                     diff.HasFlag(RoboData.Options.RobotFrames)));

            syncItems.Add(new SyncItem(Properties.Localizable.StrObjectFrames,
                                                     RoboData.Options.ObjectFrames,
                                                     controllerData.HasData(RoboData.Options.ObjectFrames),
                                                     programData.HasData(RoboData.Options.ObjectFrames),
                                                     diff.HasFlag(RoboData.Options.ObjectFrames)));

            syncItems.Add(new SyncItem(Properties.Localizable.StrCollisionObjects,
                                                     RoboData.Options.CollisionObjects,
                                                     controllerData.HasData(RoboData.Options.CollisionObjects),
                                                     programData.HasData(RoboData.Options.CollisionObjects),
                                                     diff.HasFlag(RoboData.Options.CollisionObjects)));
            return syncItems;
          }

        #endregion // Compare

        #region Synchronize

        public static bool Synchronize(RoboData programData, RoboData controllerData, IEnumerable<SyncItem> syncItems, Channel9Parser parser9, out int synchronized)

          {
            synchronized = 0;

            return true;
          }

        #endregion // Synchronize
      }
  }
