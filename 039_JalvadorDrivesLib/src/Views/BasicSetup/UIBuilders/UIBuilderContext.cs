/*
 * Holds what builders share while building one basic-setup configuration: the configuration, an
 * optional compiled script and a list of disposables released together. When the configuration has
 * a script, the constructor compiles it right away into an in-memory assembly. Builders then call
 * functions from it by method name through EvaluateFunction.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.CSharp;
using Jalvador.DrivesLib.Models.BasicSetup;

namespace Jalvador.DrivesLib.Views.BasicSetup.UIBuilders
{
    public class UIBuilderContext : IDisposable
    {
        /// <summary>
        /// Compiles the script's C# source with CodeDOM. On errors it keeps only the non-warning
        /// messages and creates no instance; otherwise it creates ClassName through its public
        /// parameterless constructor.
        /// </summary>
        public class UIBulderScrips
        {
            private object _instance;
            private string _compileErrors;

            public UIBulderScrips(BasicSetupScript basicSetupScript)
            {
                var _provider = new CSharpCodeProvider();
                var parameters = new CompilerParameters { GenerateInMemory = true };
                if (!string.IsNullOrWhiteSpace(basicSetupScript.ReferencedAssemblies))
                {
                    // ReferencedAssemblies is a semicolon-separated list, and empty pieces such as
                    // one after a trailing ';' are dropped.
                    foreach (var assembly in basicSetupScript.ReferencedAssemblies.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        parameters.ReferencedAssemblies.Add(assembly);
                    }
                }

                CompilerResults results =  _provider.CompileAssemblyFromSource(parameters, basicSetupScript.Source);
                if (results.Errors.HasErrors)
                {
                    _compileErrors = string.Join(Environment.NewLine, results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => e.ToString()));
                    return;
                }
                Assembly compiledAssembly = results.CompiledAssembly;
                _instance = compiledAssembly.CreateInstance(basicSetupScript.ClassName);
            }

            /// <summary>
            /// Looks up a public method by name with reflection and invokes it on the single shared
            /// instance. A failed compile surfaces here as an InvalidOperationException listing the
            /// compiler errors, not in the constructor.
            /// </summary>
            public object EvaluateFunction(string functioName, object[] parameters)
            {
                if (_instance == null && _compileErrors != null)
                    throw new InvalidOperationException("The setup script failed to compile:" + Environment.NewLine + _compileErrors);
                return _instance.GetType().GetMethod(functioName).Invoke(_instance, parameters);
            }
        }

        public UIBuilderContext(BasicSetupConfiguration configuration)
        {
            Configuration = configuration;
            if (Configuration.Script != null)
            {
                ScripsEngine = new UIBulderScrips(Configuration.Script);
            }
        }

        public void Dispose()
        {
            // Copying and clearing first empties the list before anything is disposed, so a second
            // Dispose call disposes nothing again.
            var toDispose = _toDispose.ToList();
            _toDispose.Clear();
            toDispose.ForEach(item => item.Dispose());
        }

        private readonly List<IDisposable> _toDispose = new List<IDisposable>();

        /// <summary>
        /// Null is ignored, and items are disposed later in registration order.
        /// </summary>
        public void RegisterForDispose(IDisposable disposable)
        {
            if (disposable != null)
            {
                _toDispose.Add(disposable);
            }
        }

        public void RegisterForDispose(IEnumerable<IDisposable> disposables)
        {
            if (disposables != null)
            {
                foreach (var disposable in disposables)
                {
                    RegisterForDispose(disposable);
                }
            }
        }

        public UIBulderScrips ScripsEngine { get; private set; }
        public BasicSetupConfiguration Configuration { get; private set; }
    }
}
