/*
 * Holds what a UI build shares: the setup configuration, an optional script engine compiled from
 * the configuration's script, and a list of disposables released together when the context is
 * disposed. The script engine compiles C# source in memory with the CodeDOM provider and creates
 * one instance of the named class. It later calls that instance's public methods by name through
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Linq;
using System.Reflection;
using Jalvador.SharedLibrary.UIBuilder.Configuration;
using Microsoft.CSharp;

namespace Jalvador.SharedLibrary.UIBuilder.View.UIBuilders
{
    public class UIBuilderContext : IDisposable
    {
        public UIBuilderScrips ScripsEngine { get; private set; }

        public UISetupConfiguration Configuration { get; private set; }

        public UIBuilderContext(UISetupConfiguration configuration)
        {
            Configuration = configuration;
            // Without a script ScripsEngine stays null, so callers must check it before calling
            // EvaluateFunction.
            if(Configuration.Script != null)
                ScripsEngine = new UIBuilderScrips(configuration.Script);
        }

        public void Dispose()
        {
            // Copying and clearing first means anything registered while items are being disposed
            // lands in the emptied list, not the one being iterated, and a second Dispose finds
            // nothing left to release.
            List<IDisposable> toDisposeList = _toDispose.ToList<IDisposable>();
            _toDispose.Clear();
            toDisposeList.ForEach(item => item.Dispose());
        }
        
        private readonly List<IDisposable> _toDispose = new List<IDisposable>();
        /// <summary>
        /// Null is ignored; the same object registered twice is disposed twice.
        /// </summary>
        public void RegisterForDispose(IDisposable disposable)
        {
            if(disposable != null)
                _toDispose.Add(disposable);
        }

        public void RegisterForDispose(IEnumerable<IDisposable> disposables)
        {
            if(disposables != null)
            {
                foreach (IDisposable disposable in disposables)
                {
                    RegisterForDispose(disposable);
                }
            }
        }

        public class UIBuilderScrips
        {
            private readonly object _instance;
            private readonly string _compileErrors;
            public UIBuilderScrips(UISetupScript basicSetupScript)
            {
                CSharpCodeProvider provider = new CSharpCodeProvider();
                CompilerParameters parameters = new CompilerParameters()
                {
                    GenerateInMemory = true
                };
                if(!String.IsNullOrWhiteSpace(basicSetupScript.ReferencedAssemblies))
                {
                    // ReferencedAssemblies is a semicolon-separated list; empty entries, such as
                    // one left by a trailing semicolon, are dropped.
                    foreach (string item in basicSetupScript.ReferencedAssemblies.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        parameters.ReferencedAssemblies.Add(item);
                    }
                }

                CompilerResults results = provider.CompileAssemblyFromSource(parameters, basicSetupScript.Source);
                // On a compile error (warnings aside) the constructor keeps the messages and returns
                // without an instance, so EvaluateFunction has nothing to call and reports them.
                if(results.Errors.HasErrors)
                {
                    _compileErrors = String.Join(Environment.NewLine, results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => e.ToString()));
                    return;
                }
                Assembly assembly = results.CompiledAssembly;

                // The instance is created through the class's parameterless constructor.
                _instance = assembly.CreateInstance(basicSetupScript.ClassName);
            }

            public object EvaluateFunction(string functionName, object[] parameters)
            {
                if(_instance == null && _compileErrors != null)
                    throw new InvalidOperationException("The setup script failed to compile:" + Environment.NewLine + _compileErrors);
                // GetMethod looks up a public method by name, and parameters must match its
                // signature in count and type.
                return _instance.GetType().GetMethod(functionName).Invoke(_instance, parameters);
            }
        }
    }
}
