/*
 * Builds program generators that use their own ProfileBasicCodeGenerator for code generation.
 * Program creation, the preview and editor factories, the language name and the descriptors are
 * all forwarded to the factory passed to the constructor.
 */
using System.Collections.Generic;
using System.Windows;

using Jalvador.ProfilesLib.Logic;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.CamGenTool
{
	class ProfileMinoLinCodeGenerationFactory : FactoryBase, IProgramGeneratorFactory
	{
		/// <summary>
		/// Used for every member except CreateGenerator, so it must be set for those calls to work.
		/// </summary>
		private IProgramGeneratorFactory _nativeBasicFactory;

		public ProfileMinoLinCodeGenerationFactory(IProgramGeneratorFactory nativeBasicFactory)
		{
			_nativeBasicFactory = nativeBasicFactory;
		}

		#region IProgramGeneratorFactory Members
		public IXmlTransform CreateGenerator(IProject project)
		{
			// Each call returns a new generator, and the project argument is not used.
			return new ProfileBasicCodeGenerator();
		}
		#endregion

		#region ICodeGeneratorFactory Members
		public IItemBase CreateProgram(FrameworkElement sender, string itemName, string sourceCode, IProject project, ProgramFactoryFlags options)
		{
			return _nativeBasicFactory.CreateProgram(sender, itemName, sourceCode, project, options);
		}

		public IItemViewFactory PreviewFactory
		{
			get { return _nativeBasicFactory.PreviewFactory; }
		}

		public IItemViewFactory EditorFactory
		{
			get { return _nativeBasicFactory.EditorFactory; }
		}

		public string ProgramLanguageName
		{
			get { return _nativeBasicFactory.ProgramLanguageName; }
		}

		public IEnumerable<IItemDescriptorBase> Descriptors
		{
			get { return _nativeBasicFactory.Descriptors; }
		}
		#endregion

		/// <summary>
		/// Registering and unregistering do nothing extra here.
		/// </summary>
		protected override void OnRegister()
		{
		}

		protected override void OnUnregister()
		{
		}
	}
}
