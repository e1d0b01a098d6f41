using System;
using System.Collections.Generic;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.PlugIns.IEC61131_3.Views;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// A structure data type of an IEC project. Like a union it is kept in the database as a
    /// program of the type section whose group holds the members, marked "Struct" in its type
    /// property, and it is offered in the toolbox with the structures.
    /// </summary>
    public class IECObjectStruct : IECObjectComplexType
    {
        public IECObjectStruct(IECContainer project, uint itemID, IList<IECObjectType> container)
            : base(project, itemID, container, true)
        {
        }

        /// <summary>
        /// Creates the structure in the database; throws when the name is refused.
        /// </summary>
        public IECObjectStruct(IECContainer project, string name, string desc, IList<IECObjectType> container)
            : base(project, unchecked((uint)-1), container, false)
        {
            uint flags = 16;
            using (new DisableOnlineChange(Container))
            {
                ItemID = DBSrv.CreateProgram(Container.DbClient, project.ProjectID, 31, flags, 0, name);
            }
            if (ItemID == 0)
            {
                throw new ApplicationException(string.Format(Properties.Localizable.FormatCantCreateType, name));
            }

            DBSrv.RegisterProgramChanges(Container.DbClient, project.ProjectID, ItemID);

            // Marks this program item as a structure in the database.
            DBSrv.SetProperty(Container.DbClient, Container.ProjectID, ItemID, (uint)DBProps.TYPE_DESC, "Struct");

            Description = desc;

            AddThisAsStruct();

            Folder = project.EnsureDefaultFolder(this);
        }

        protected override IECObjectComplexType CreateInstance(string newName)
        {
            return new IECObjectStruct(Container, newName, Description, this._container);
        }

        /// <summary>
        /// Removes any existing entry first so renames and repeated calls never leave duplicates.
        /// </summary>
        protected override void AddThisAsStruct()
        {
            RemoveThisAsStruct();

            var fb = new FunctionBlockInfo(DisplayName, FunctionBlockToolBoxComponent.CategoryStructuresName, FunctionBlockToolBoxComponent.CategoryStructuresName, 0, ItemID, 0, 0, true, true, Container.DbClient, Container.ProjectID, false, false);
            Container.Structures.Add(fb);
            Container.UpdateToolBox();
        }

        protected override void RemoveThisAsStruct()
        {
            FunctionBlockInfo fb = null;
            foreach (var f in Container.Structures)
            {
                if (f.ID == ItemID)
                {
                    fb = f;
                    break;
                }
            }
            if (fb != null)
                Container.Structures.Remove(fb);
            Container.UpdateToolBox();
        }

        public override string ItemType => Properties.Localizable.StrStructures;
    }
}
