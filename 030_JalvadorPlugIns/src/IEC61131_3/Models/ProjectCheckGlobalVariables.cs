using System.Collections.Generic;
using System.Linq;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Compares the global variables of an IEC project with the global data of its motion project:
    /// one item per variable that is missing on one side or whose type differs.
    /// </summary>
    public class ProjectCheckGlobalVariables
    {
        /// <summary>
        /// One variable of the check and what is to be done with it.
        /// </summary>
        public class Item
        {
            public Item(string name, ProjectCheck.Action action, string projectType, string globalType)
            {
                Name = name;
                Action = action;
                ProjectType = projectType;
                GlobalType = globalType;
            }

            public string Name { get; private set; }

            public ProjectCheck.Action Action { get; set; }

            /// <summary>The type in the IEC project; null when the variable is not there.</summary>
            public string ProjectType { get; private set; }

            /// <summary>The type in the global data; null when the variable is not there.</summary>
            public string GlobalType { get; private set; }

            public override string ToString()
            {
                return string.Format("{0}: {1} ({2} / {3})", Name, Action, ProjectType ?? "-", GlobalType ?? "-");
            }
        }

        private readonly List<Item> _items = new List<Item>();

        public IEnumerable<Item> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// Builds the items; false when the project has no global variables to compare with (no
        /// motion project, no global data, or its content is not loaded).
        /// </summary>
        public bool Build(IECContainer project)
        {
            _items.Clear();
            GlobalDataManager globalData = project?.Project?.GlobalData;
            if (globalData == null || !project.IsContentLoaded || project.GlobalVariables == null)
                return false;

            List<IECObjectVariable> locals = project.GlobalVariables.Variables.ToList();
            List<Variable> globals = globalData.Variables.ToList();

            foreach (Variable global in globals)
            {
                IECObjectVariable local = locals.FirstOrDefault(v => v.DisplayName == global.Name);
                if (local == null)
                    _items.Add(new Item(global.Name, ProjectCheck.Action.Add, null, global.Type));
                else if (local.VariableType != global.Type)
                    _items.Add(new Item(global.Name, ProjectCheck.Action.Update, local.VariableType, global.Type));
                else
                    _items.Add(new Item(global.Name, ProjectCheck.Action.Ignore, local.VariableType, global.Type));
            }

            foreach (IECObjectVariable local in locals.Where(v => globals.All(g => g.Name != v.DisplayName)))
                _items.Add(new Item(local.DisplayName, ProjectCheck.Action.Export, local.VariableType, null));

            return true;
        }
    }
}
