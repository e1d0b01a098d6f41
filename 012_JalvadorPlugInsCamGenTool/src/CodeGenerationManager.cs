namespace Jalvador.PlugIns.CamGenTool
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using Jalvador.SharedLibrary;
    using Jalvador.ProfilesLib;
    using Jalvador.ProfilesLib.Models;

    /// <summary>
    /// Abstract factory for the different programming languages
    /// </summary>
    internal static class CodeGenerationManager
    {
        private static IProgramGeneratorFactory _defaultFactory;
        private static List<string> _supportedProgrammingLanguages;

        static CodeGenerationManager()
        {
            // The registry's MinoLin factory is wrapped once at type initialisation, so it must
            // be registered before this class is first used. If this lookup throws, the type fails
            // to initialise and every later access throws too.
            _defaultFactory = new ProfileMinoLinCodeGenerationFactory(CodeGenerationRegistry.GetFactory("MinoLin"));
        }

        /// <summary>
        /// Gets the code generation factory for MinoLin.
        /// </summary>
        public static IProgramGeneratorFactory DefaultFactory
        {
            get { return _defaultFactory; }
        }

        /// <summary>
        /// Gets the code generation factory based on the specified profile programming language.
        /// </summary>
        public static IProgramGeneratorFactory GetFactoryFor(Curve profile)
        {
            // Null, empty and any casing of "MinoLin" all get the wrapped default. Every other
            // name is passed straight to the registry.
            var language = profile.ProgrammingLanguage;
            if (string.IsNullOrEmpty(language))
            {
                return CodeGenerationManager.DefaultFactory;
            }

            if (String.Compare(language, "MinoLin", true) == 0)
            {
                return CodeGenerationManager.DefaultFactory;
            }

            return CodeGenerationRegistry.GetFactory(profile.ProgrammingLanguage);
        }

        /// <summary>
        /// Gets all supported programming languages for camming.
        /// </summary>
        public static IEnumerable<string> SupportedProgrammingLanguages
        {
            get
            {
                // The list is built once and cached, so languages registered after the first read
                // never appear. MinoLin is always first, and a registry entry named exactly
                // "MinoLin" is skipped to avoid listing it twice.
                if (_supportedProgrammingLanguages == null)
                {
                    _supportedProgrammingLanguages = new List<string>();
                    _supportedProgrammingLanguages.Add("MinoLin");
                    CodeGenerationRegistry.EnumFactories((lang, factory) =>
                    {
                        if (lang != "MinoLin")
                        {
                            _supportedProgrammingLanguages.Add(lang);
                        }
                        // The callback returns true for every entry.
                        return true;
                    });
                }
                return _supportedProgrammingLanguages;
            }
        }
    }
}
