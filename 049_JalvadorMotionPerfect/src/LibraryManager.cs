using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.SharedLibrary;
using System.Collections.ObjectModel;
using Jalvador.SharedLibrary.Text;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// One manager per project, stored on the project as an attached object, gathers the functions
    /// found in the project's registered libraries.
    /// </summary>
    public class LibraryManager : IDisposable, Jalvador.SharedLibrary.ILibraryManager
    {
        private IProject _owner;
        private ObservableCollection<LibraryFunction> _functions = new ObservableCollection<LibraryFunction>();
        private List<Program_BASIC_Library> _libraries = new List<Program_BASIC_Library>();

        private LibraryManager(IProject owner)
        {
            _owner = owner;
            // Attaching under a fixed key lets GetOrCreateManager find this same instance later.
            _owner.SetAttachedObject("MinoLinLibraryManager_Name", this);
        }

        /// <summary>
        /// Gets the library manager for the project provided or creates one if not already present. Each non-library
        /// project has a distinct manager.
        /// </summary>
        /// <param name="project"></param>
        /// <returns>An instance of a library manager for the project.</returns>
        public static LibraryManager GetOrCreateManager(IProject project)
        {
            // Creates a manager on first use, so calling this for a lookup alone still attaches a
            // manager to the project.
            LibraryManager manager = project.GetAttachedObject("MinoLinLibraryManager_Name") as LibraryManager;
            if (manager == null)
            {
                manager = new LibraryManager(project);
            }
            return manager;
        }

        void IDisposable.Dispose()
        {
            // Releases only the project reference; library event handlers stay attached.
            _owner = null;
        }
   
        IEnumerable<LibraryFunction> ILibraryManager.Functions
        {
            get { return _functions; }
        }

        /// <summary>
        /// Gets the functions collection.
        /// </summary>
        /// <param name="project"></param>
        /// <returns>An IEnumerable of functions.</returns>
        public static IEnumerable<LibraryFunction> GetFunctions(IProject project)
        {
            ILibraryManager manager = GetOrCreateManager(project);
            return manager.Functions;
        }

        /// <summary>
        /// Registers a library (Program_BASIC_Library) with the library manager for the library's project and updates
        /// the functions collection.
        /// </summary>
        /// <param name="library">The library to register.</param>
        public static void Register(Program_BASIC_Library library)
        {
            LibraryManager manager = GetOrCreateManager(library.Project);
            // Registering an already-known library does nothing, so its functions are not parsed
            // here.
            if (!manager._libraries.Contains(library))
            {
                // handle code change event for libraries
                library.NotifyCodeFileChanged -= manager.OnLibraryCodeFileChanged;
                library.NotifyCodeFileChanged += manager.OnLibraryCodeFileChanged;
                // handle library opened event
                library.NotifyCodeFileLoaded -= manager.OnLibraryCodeFileLoaded;
                library.NotifyCodeFileLoaded += manager.OnLibraryCodeFileLoaded;
                manager._libraries.Add(library);
            }
        }

        private void OnLibraryCodeFileLoaded(object sender, Program p)
        {
            Program_BASIC_Library library = p as Program_BASIC_Library;
            if (library != null)
            {               
                UpdateFunctionsInLibrary(library, sender as ITextLineControl, false);
            }        
        }

        private void OnLibraryCodeFileChanged(object sender, Program p)
        {
            Program_BASIC_Library library = p as Program_BASIC_Library;
            if (library != null)
            {
                UpdateFunctionsInLibrary(library, sender as ITextLineControl, false);
            }
        }

        /// <summary>
        /// First drops every function whose location is this library, then parses again, so
        /// reloading never leaves duplicates.
        /// </summary>
        private void UpdateFunctionsInLibrary(Program_BASIC_Library library, ITextLineControl editor, bool onlyRemove)
        {
            // remove all functions from specified library
            var fToRemove = _functions.Where(f => f.Location == library).ToList();
            foreach (LibraryFunction f in fToRemove)
            {
                _functions.Remove(f);
            }
            if (onlyRemove)
            {
                return;
            }

            // parse library for functions
            using (ILineIterator iterator = editor != null ? editor.CreateLineIterator() : new LineIteratorFile(library.FileNameAndPath))
            {
                // process functions
                FunctionCreator functionCreator = new FunctionCreator(_functions, library);

                // process lines in the library file
                while (iterator.MoveNext())
                {
                    var lineChars = iterator.Text;
                    if (!string.IsNullOrEmpty(lineChars))
                    {
                        // The parser reports lines relative to the current one, so the creator
                        // adds this base index to them.
                        functionCreator.Line = iterator.LineIndex;
                        string[] splitLine = Jalvador.SharedLibrary.Parser_BAS.GetSplitLineText(iterator);
                        if (splitLine != null)
                        {
                            Jalvador.SharedLibrary.Parser_BAS.IsFunctionDefinition(splitLine, functionCreator.OnFunctionDetected, null);
                        }
                    }
                    // end if there is no more text in the library only
                    if (iterator.LineIndex < 0)
                    {
                        break;
                    }
                }
            }   
        }

        /// <summary>
        /// Removes the library specified from the library collection and cleans up its functions in the functions collection.
        /// </summary>
        /// <param name="library"></param>
        public static void Unregister(Program_BASIC_Library library)
        {
            LibraryManager manager = GetOrCreateManager(library.Project);

            library.NotifyCodeFileChanged -= manager.OnLibraryCodeFileChanged;
            library.NotifyCodeFileLoaded -= manager.OnLibraryCodeFileLoaded;
            // onlyRemove is true, so no parse happens and the editor may be null.
            manager.UpdateFunctionsInLibrary(library, null, true);
            manager._libraries.Remove(library);
        }

        private class FunctionCreator
        {
            private IProjectItem _library;
            private ObservableCollection<LibraryFunction> _functions;

            public FunctionCreator(ObservableCollection<LibraryFunction> functions, IProjectItem library)
            {
                _functions = functions;
                _library = library;
            }

            public bool OnFunctionDetected(int line, int offset, string name, string arguments, string returnType)
            {                
                // Gives an absolute line: the base line set before parsing plus the parser's
                // relative line.
                _functions.Add(new LibraryFunction(this.Line + line, offset, name, _library, arguments, returnType));
                return true;
            }

            public int Line { get; set; }
        }
     
    }
}
