/*
 * Serves as the shared base for struct-like IEC types whose name and data live in the native
 * project database reached through DBSrv. DisplayName is read from the database on each access.
 * Renaming goes through DBSrv with online change disabled, then marks the project dirty,
 * re-registers the derived type's toolbox entry and updates the project types. Copy asks the
 * derived class for a new database entry, registers it with the container and rebuilds each member
 * variable in the new group. Members are read from the container's group that matches the current
 * name, which is also what DependsOn walks recursively.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public abstract class IECObjectComplexType : IECObjectType
    {
        /// <summary>
        /// addAsStruct lets a derived constructor defer registration until its database entry
        /// exists; the creating IECObjectUnion constructor passes false and calls AddThisAsStruct
        /// itself.
        /// </summary>
        protected IECObjectComplexType(IECContainer project, uint itemID, IList<IECObjectType> container, bool addAsStruct)
            : base(project, itemID, container)
        {
            if (addAsStruct)
            {
                AddThisAsStruct();
            }
        }

        protected abstract IECObjectComplexType CreateInstance(string newName);

        protected abstract void AddThisAsStruct();

        protected abstract void RemoveThisAsStruct();

        public override bool MatchTypeId(uint id)
        {
            if (ItemID == id)
            {
                return true;
            }
            // Besides its own ItemID, the type also matches the id the database returns when it is
            // looked up by its current name.
            return DBSrv.FindType(Container.DbClient, Container.ProjectID, DisplayName) == id;
        }

        public void RaiseChanged()
        {
            // The id found by name is cast to int and reported to the container as a Changed
            // event.
            uint typeId = DBSrv.FindType(Container.DbClient, Container.ProjectID, DisplayName);
            Container.OnTypeChangeEvent((int)typeId, IECContainer.TypeChangedEventType.Changed);
        }

        /// <summary>
        /// Creates a copy of this type, including its members, under the specified name.
        /// </summary>
        /// <param name="newName">Name of the new type.</param>
        /// <returns>The new instance.</returns>
        public override IECObject Copy(string newName)
        {
            // The derived class creates the new database entry under newName; here it is only
            // registered with the container.
            var copy = CreateInstance(newName);

            var itemId = DBSrv.FindGroup(Container.DbClient, Container.ProjectID, copy.DisplayName);

            Container.OnAddType(copy);
            Container.OnAddGroup(itemId);

            // Cached types are cleared after the copy is added so later type lookups include it.
            Container.ClearCachedTypes();

            var ours = this.Group;
            var copys = copy.Group;

            // Members are copied only when both groups resolve; otherwise the copy is returned
            // with no members. Each variable is recreated from type, string length, direction
            // flags, name and index, with the remaining arguments passed as empty or default
            // values, and then array dimensions, comment and read-only are copied.
            if (ours != null && copys != null)
            {
                foreach (var oldV in ours.Variables)
                {
                    var newV = copys.CreateVariable(oldV.VariableType, oldV.StringLength, oldV.IsInput, oldV.IsOutput, oldV.DisplayName, oldV.IndexInGroup, null, "", false, "", "", false, default(apiaccess_t), false);
                    newV.ArrayMultyDimension = oldV.ArrayMultyDimension;
                    newV.Comment = oldV.Comment;
                    newV.IsReadOnly = oldV.IsReadOnly;
                }
            }

            return copy;
        }

        /// <summary>
        /// Looked up by name on each access, so after a rename it follows the new name, and it is
        /// null when no group has that name.
        /// </summary>
        public IECObjectGroup Group => Container.FindGroup(DisplayName);

        protected override void OnDispose(bool isDisposing)
        {
            // The toolbox entry is removed only on explicit disposal, before base cleanup.
            if (isDisposing)
                RemoveThisAsStruct();

            base.OnDispose(isDisposing);
        }

        /// <summary>
        /// Gets/Sets display name of item
        /// Throws an exception if unable to rename to the desired name.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                uint tree = 0;
                uint flags = 0;
                uint error = 0;
                // The out values are discarded; the lock is held while the native string buffer is
                // converted to a managed string.
                using (DBSrv.LockStringValueBuffer())
                {
                    return PtrToString.PtrToStringUnicode(DBSrv.GetProgramDesc(Container.DbClient, Container.ProjectID, ItemID, out tree, out flags, out error));
                }
            }

            set
            {
                var oldName = DisplayName;
                // Assigning the current name does nothing.
                if (oldName != value)
                {
                    using (new DisableOnlineChange(Container))
                    {
                        uint result = DBSrv.RenameProgram(Container.DbClient, Container.ProjectID, ItemID, value);
                        if (result != 0)
                        {
                            // A nonzero result aborts the rename with the database's message, so
                            // none of the steps below run.
                            throw new ApplicationException(string.Format(Properties.Localizable.FailedToRename_X, PtrToString.PtrToStringUnicode(DBSrv.GetMessage(result))));
                        }

                        OnRename(value, oldName);
                    }
                    Container.SetDirty("IECObjectStruct.DisplayName");

                    // Re-registering after the rename rebuilds the toolbox entry under the new
                    // name before listeners and project types are updated.
                    AddThisAsStruct();
                    NotifyPropertyChanged(nameof(DisplayName));
                    UpdateProjectTypes(oldName, value);
                }
            }
        }

        protected virtual void OnRename(string newName, string oldName)
        {
        }

        public override string Comment
        {
            get { return base.Comment; }
            set
            {
                base.Comment = value;

                var group = Group;

                // The group's comment is kept in step with the type's comment, and it is written
                // only when it differs.
                if (group != null && group.Comment != value)
                {
                    group.Comment = value;
                }
            }
        }

        public override bool DependsOn(IECObjectType type)
        {
            // Variables are copied to an array before the loop, and the result is true as soon as
            // any member depends on type.
            var variables = Group.Variables.ToArray();
            foreach (var child in variables)
            {
                if (MemberDependsOn(child, type))
                    return true;
            }

            return false;
        }

        private static bool MemberDependsOn(IECObjectVariable variable, IECObjectType type)
        {
            string typeName = type.DisplayName;
            // Type names compare case-insensitively: a member of type "Point" matches a type named
            // "POINT".
            if (string.Compare(variable.VariableType, typeName, true) == 0)
            {
                return true;
            }
            var varTypeName = variable.VariableType;
            // Otherwise the member's own type is found in its container's Types and checked
            // recursively, so a dependency through nested structs is also found.
            var varType = variable.Container?.Types
                ?.FirstOrDefault(item => string.Compare(item.DisplayName, varTypeName, true) == 0);
            if (varType != null && varType.DependsOn(type))
                return true;
            return false;
        }
    }
}
