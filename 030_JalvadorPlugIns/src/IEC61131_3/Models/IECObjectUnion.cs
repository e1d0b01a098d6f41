/*
 * Provides a union type stored in the project database that is also listed as a toolbox entry in
 * the container's Unions collection. One constructor wraps an existing item. The other creates the
 * database entry, tags it with the type "Union", registers it in the toolbox and places it in the
 * default folder.
 */
using System;
using System.Collections.Generic;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.PlugIns.IEC61131_3.Views;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class IECObjectUnion : IECObjectComplexType
    {
        /// <summary>
        /// An existing item already has a valid ItemID, so the base registers it right away.
        /// </summary>
        public IECObjectUnion(IECContainer project, uint itemID, IList<IECObjectType> container)
            : base(project, itemID, container, true)
        {
        }

        public IECObjectUnion(IECContainer project, string name, string desc, IList<IECObjectType> container)
            : base(project, unchecked((uint) -1), container, false)
        {
            uint flags = 16;
            using (new DisableOnlineChange(Container))
            {
                ItemID = DBSrv.CreateProgram(Container.DbClient, project.ProjectID, 31, flags, 0, name);
            }
            // An ItemID of 0 from CreateProgram means creation failed, and the type name is
            // reported.
            if (ItemID == 0)
            {
                throw new ApplicationException(string.Format(Properties.Localizable.FormatCantCreateType, name));
            }

            DBSrv.RegisterProgramChanges(Container.DbClient, project.ProjectID, ItemID);

            DBSrv.SetProperty(Container.DbClient, Container.ProjectID, ItemID, 4 /* PROP_TYPE */, "Union");

            Description = desc;

            // Runs after the database entry and description are set, so the toolbox entry gets the
            // real name and id; Folder is assigned last.
            AddThisAsStruct();

            Folder = project.EnsureDefaultFolder(this);
        }

        protected override IECObjectComplexType CreateInstance(string newName)
        {
            // The copy keeps this union's description and the same type list.
            return new IECObjectUnion(Container, newName, Description, this._container);
        }

        protected override void OnRename(string newName, string oldName)
        {
        }

        protected override void AddThisAsStruct()
        {
            // Removing first keeps one entry per ItemID when this is called again, for example
            // after a rename.
            RemoveThisAsStruct();

            var fb = new FunctionBlockInfo(DisplayName, FunctionBlockToolBoxComponent.CategoryUnionsName, FunctionBlockToolBoxComponent.CategoryUnionsName, 0, ItemID, 0, 0, true, true, Container.DbClient, Container.ProjectID, true, false);
            Container.Unions.Add(fb);
            Container.UpdateToolBox();
        }

        protected override void RemoveThisAsStruct()
        {
            // Only the first entry with a matching ID is removed, and the toolbox is refreshed
            // even when none matched.
            FunctionBlockInfo fb = null;
            foreach (var f in Container.Unions)
            {
                if (f.ID == ItemID)
                {
                    fb = f;
                    break;
                }
            }
            if (fb != null)
                Container.Unions.Remove(fb);
            Container.UpdateToolBox();
        }

        public override string ItemType => Properties.Localizable.StrUnions;
    }
}
