using Jalvador.Themes;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary;
using System;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public partial class TypesWindow : TWindow, IHelp
    {
        /// <summary>
        /// We leave IEC hardcoded here. There is no need to do per-language based. Unless we reuse this window, but still unlikely
        /// in the future for another programming language.
        /// </summary>
        public string HelpKeyword
        {
            get { return "IEC/IEC_Types_Editor"; }
        }
        
		/// <summary>
		/// The types window with no type preselected.
		/// </summary>
		public TypesWindow(IECContainer project)
			: this(project, null)
		{
		}

		public TypesWindow(IECContainer project, IECObjectType type)
        {
            // Both checks run before InitializeComponent, so a rejected call never builds the
            // window.
            if (project == null)
                throw new ArgumentNullException("No project");

            if (project.IsProtected)
                throw new System.InvalidOperationException("Can not edit types in a project with protected programs.");

            InitializeComponent();

            var content = new IECTypesContent(project);

            // With a null type the content opens with no preselected entry.
            if (type != null)
                content.Select(type);

            Content = content;
        }
    }
}
