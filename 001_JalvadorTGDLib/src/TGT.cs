/*
 * Holds one UI configuration: the components made from exported control types, enum type
 * descriptors, global variables, local functions, a UI layout and free-text notes, and moves that
 * whole set to and from XML. ImportAssembly reflects over an assembly, finds visible types that
 * carry an attribute named TGTExportedAttribute or derive from Control or ContainerControl, and
 * registers add, remove, merge and update steps under an ImportAction tree. Save writes the root
 * element, components grouped by assembly, descriptors, variables, layout and functions, and Load
 * reads the same elements back through ReadXmlNode callbacks. After loading, UpdatePropertyTypes
 * and UpdateUsedAssemblies run in that order. LoadingBegin, LoadingProgress and LoadingEnd report
 * progress for import, save and load alike.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Jalvador.BaseLib;
using Jalvador.TGDLib.Properties;

namespace Jalvador.TGDLib
{
    /// <summary>
    /// Main class to hold and manage app-specific UI structures
    /// </summary>
    public class TGT : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Save writes the literals 1 and 0 as the version attributes rather than these constants,
        /// so both places must change together.
        /// </summary>
        public const int VersionMajor = 1;
        public const int VersionMinor = 0;
        //for our call-back seer mechanism
        private int _localFunctionsSyncEvent;

        //don't want to wrap these up in our component objects, so we'll have local function objects here
        private Dictionary<string, LocalFunction> _localFunctionsDictionary;

        /// <summary>
        /// These element names form the XML vocabulary shared by Save and Load; renaming one stops
        /// files written with the old name from loading.
        /// </summary>
        private const string s_KeyComponents = "Components";
        private const string s_KeyComponent = "Component";
        private const string s_KeyTypeDescriptors = "TypeDescriptors";
        private const string s_KeyGlobalVariables = "GlobalVariables";
        private const string s_KeyVariable = "Variable";
        private const string s_KeyLocalFunctions = "LocalFunctions";
        private const string s_KeyFunction = "Function";

        /// <summary>
        /// Attribute names on the root element; Load falls back to 1 and 0 when they are missing or
        /// not numeric.
        /// </summary>
        public const string s_keyVersionMajor = "VerMajor";
        public const string s_keyVersionMinor = "VerMinor";
        public const string s_KeyTGT = "TGT";
        public const string s_XSDNamespace = "belladex:hmi:tgt";

        /// <summary>
        /// Attribute on each Assembly element holding the assembly full name; the spelling is part
        /// of the file format and must stay as it is.
        /// </summary>
        private const string s_keyAssemblyFullName = "FulName";
        public const string s_keyAssemblies = "Assemblies";
        private const string s_keyAssembly = "Assembly";
        private const string s_keyComponents = "Components";
        private const string s_keyNotes = "Notes";
        /// <summary>
        /// These collections are created once and never replaced, so handlers attached to them,
        /// such as the one in the constructor, stay valid for the object's lifetime.
        /// </summary>
        private ObservableCollection<Component> _components = new ObservableCollection<Component>();
        private ObservableCollection<string> _assemblies = new ObservableCollection<string>();
        private ObservableCollection<EnumTypeDescriptor> _enums = new ObservableCollection<EnumTypeDescriptor>();
        //uiLayout
        private UILayout _uiLayout = new UILayout();

        private ObservableCollection<Variable> _globalVariables = new ObservableCollection<Variable>();
       private ObservableCollection<LocalFunction> _localFunctions = new ObservableCollection<LocalFunction>();
        public const string IconFolder = "TGT\\Icons";

        //sync event count for dictionary
        private int _localFunctionsDictionarySyncEvent = -1;
        /// <summary>
        /// Starts empty so Save skips the Notes element for a new configuration.
        /// </summary>
        private string _notes = string.Empty;
        
        public TGT()
        {
            // Each add, remove, replace, move or clear on LocalFunctions raises CollectionChanged
            // and bumps the counter that LocalFunctionsDictionary compares against.
            _localFunctions.CollectionChanged += (s, e) => _localFunctionsSyncEvent++;
        }
        // possibly long-lasting load, constantly updating the progress of it

        /// <summary>
        /// Loading has been begun
        /// </summary>
        public event EventHandler LoadingBegin;
        /// <summary>
        /// Progress is made during the load.
        /// </summary>
        public event EventHandler<TGTLoadEventArgs> LoadingProgress;
        /// <summary>
        /// Loading has ended
        /// </summary>
        public event EventHandler LoadingEnd;

        /// <summary>
        /// Quick description of the project
        /// </summary>
        public string Notes
        {
            get
            {
                return _notes;
            }
            set
            {
                // Raises PropertyChanged only on a real change, so setting the same text twice
                // notifies once.
                if (_notes != value)
                {
                    _notes = value;
                    NotifyPropertyChanged(s_keyNotes);
                }
            }
        }
        public ObservableCollection<Component> Components
        {
            get { return _components; }
            
        }

        //list of assemblies used by this configuration

        public ObservableCollection<string> Assemblies
        {
            get { return _assemblies; }
            
        }

        public ObservableCollection<EnumTypeDescriptor> Enums
        {
            get { return _enums; }
            
        }

        public UILayout UILayout
        {
            get { return _uiLayout; }
        }
        
        public ObservableCollection<Variable> GlobalVariables
        {
            get { return _globalVariables; }
           
        }

        public ObservableCollection<LocalFunction> LocalFunctions
        {
            get { return _localFunctions; }
            
        }

        //we will construct the dictionary whenever needed- tricky to serialize it
        public Dictionary<string, LocalFunction> LocalFunctionsDictionary
        {
            get
            {
                // Built lazily on first read and then reused; only its contents are rebuilt later.
                if (_localFunctionsDictionary ==null)
                {
                    _localFunctionsDictionary = new Dictionary<string, LocalFunction>();                   
                }

                // The counter moves on every add, remove, replace or clear of LocalFunctions, so a
                // differing value means the list changed since the last build. The field starts at
                // -1 and the counter at 0, so the first read always builds. Each build empties the
                // dictionary and refills it from the list.
                if (_localFunctionsDictionarySyncEvent != _localFunctionsSyncEvent)
                {
                    _localFunctionsDictionary.Clear();
                    foreach (LocalFunction lf in _localFunctions)
                    {
                        // Keys are lower-cased, so lookups must lower-case the name too; two
                        // functions whose names differ only in case share one key and the later
                        // one in the list wins. Only changes to the list move the counter, so
                        // changing the Name of a function already in the list keeps its old key
                        // until the list itself changes.
                        _localFunctionsDictionary[lf.Name.ToLower()] = lf;
                    }
                    _localFunctionsDictionarySyncEvent = _localFunctionsSyncEvent;                        
                }
                return _localFunctionsDictionary;
            }
            
        }

        /// <summary>
        /// A new list is built on every read. Index 0 (Control) is used elsewhere to find the
        /// Windows Forms assembly and its resources, and both full names serve as the fallback
        /// export list in ImportAssembly.
        /// </summary>
        public static List<Type> BaseControlTypes => new List<Type>() { typeof(Control), typeof(ContainerControl) };
        static ResourceManager _baseControlResourceManager;
        public static ResourceManager BaseControlResourceManager
        {
            get
            {
                if (_baseControlResourceManager == null)
                {
                    // Created on first read and reused afterwards; it reads the
                    // "System.Windows.Forms" resources from the assembly that defines Control.
                    _baseControlResourceManager = new ResourceManager("System.Windows.Forms", BaseControlTypes[0].Assembly);
                }
                return _baseControlResourceManager;
            }
        }

        /// <summary>
        /// The handler is passed in as a value, so a null check is enough to skip raising when no
        /// one has subscribed.
        /// </summary>
        private void RaiseEvent(EventHandler e)
        {
            if (e != null)
            {
                e(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Wraps the percentage and message in TGTLoadEventArgs; for example 50 handled of 200
        /// gives 25.
        /// </summary>
        private void RaiseEvent(EventHandler<TGTLoadEventArgs> e, double percentage, string message)
        {
            if (e != null)
            {
                e(this, new TGTLoadEventArgs(percentage, message));
            }
        }
        /// <summary>
        /// Empties every part of the configuration. Clearing LocalFunctions moves the sync counter,
        /// so the next LocalFunctionsDictionary read rebuilds an empty dictionary.
        /// </summary>
        public void Clear()
        {
            Assemblies.Clear();
            Components.Clear();
            Enums.Clear();
            GlobalVariables.Clear();
            LocalFunctions.Clear();
            UILayout.Clear();
            // Goes through the setter, so listeners get a Notes change when text was present.
            Notes = string.Empty;
            
        }

        public void New()
        {
            // Assemblies is rebuilt from Components, which Clear has just emptied.
            Clear();
            //Current-limitation : should have one assembly at least, for the controls to inhibit properly
            UpdateUsedAssemblies();
            
    return;
}

        /// <summary>
        /// Loads the known system assemblies.
        /// </summary>
        public void LoadSystemAssemblies(bool checkForPresense, ImportAction rootAction)
        {
            //load all the well know basic assemblies here
            var t = BaseControlTypes[0];
            if (t != null)
            {
                bool found = false;
                // When presence is not checked, found stays false and the assembly is always
                // imported.
                if (checkForPresense)
                {
                    //search for the control assembly in the list of used assemblies
                    foreach (var asm in Assemblies)
                    {
                        if (string.Compare(asm, t.Assembly.FullName) == 0)
                        {
                            found = true;
                            break;
                        }
                    }
                }
                // Imports with updateVersion true, so existing components from any version of the
                // same assembly are matched by simple name.
                if (!found)
                {
                    //found the assembly for the System controls - now import it
                    ImportAssembly(t.Assembly, BaseControlResourceManager, true, rootAction);
                }
            }
        }

        public bool HasAssembly(Assembly asm, bool fullMatch)
        {
            if (fullMatch)
            {
                return Assemblies.Contains(asm.FullName);
            }
            else
            {
                // check if this is an assembly of similar version
                foreach (var linkedAsm in Assemblies)
                {
                    // Parsing both names into AssemblyName strips version, culture and key so Name
                    // can be compared alone.
                    var linkedName = new AssemblyName(linkedAsm);
                    var newName = new AssemblyName(asm.FullName);
                    if (string.Compare(linkedName.Name, newName.Name) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        //simple static utility to strip a class down to its concrete name
        public static string ShortTypeName(string str)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }

            string result = str;
            //strip the namespace
            int lastDot = result.LastIndexOf('.');
            // Keeps the text after the last dot: "System.Windows.Forms.Control" becomes "Control";
            // a name without a dot comes back whole.
            if (lastDot >= 0)
            {
                result = result.Substring(lastDot + 1);
            }
            return result;
        }

        /// <summary>
        /// Builds change actions for one assembly under rootAction instead of changing Components
        /// directly: removals for types that no longer exist, merges for types first seen in
        /// another assembly version, updates for known types and additions for new ones.
        /// updateVersion chooses between exact full-name and simple-name matching of component
        /// assemblies.
        /// </summary>
        public void ImportAssembly(Assembly assembly, global::System.Resources.ResourceManager rm, 
            bool updateVersion, ImportAction rootAction)
        {
            //collect the types from the assembly
            var types = assembly.GetTypes();
            // Parsed once so the simple name can be compared in both matching passes.
            var assemblyName = new AssemblyName(assembly.FullName);
            // Collected first so Components is not modified while it is enumerated.
            var redundantComponents = new List<Component>();
            //first, compile a list of components to be removed due to the presence of the new assembly
            foreach (var comp in Components)
            {
                bool found = false; 
                // Without updateVersion only components from exactly this assembly build are
                // candidates; with it, any version with the same simple name is.
                if (!updateVersion)
                {
                    //if there is the exact assembly, then only component types will be matched
                    found = (string.Compare(comp.Assembly, assembly.FullName) == 0);
                }
                else
                {
                    //if there is another version assembly, then only name will be matched
                    var compAsmName = new AssemblyName(comp.Assembly);
                    found = (string.Compare(compAsmName.Name, assemblyName.Name) == 0);
                }

                // A matching component is removed only when the assembly no longer defines a type
                // with the component's TypeName.
                if (found)
                {
                    //we'll delete this component, but are we sure the type has gone?
                    bool stillfound = false;
                    // GetTypes is expected to return an array; the null check guards the search
                    // and the later early return.
                    if (types != null)
                    {
                        foreach (var t in types)
                        {
                            if (string.Compare(comp.TypeName, t.FullName) == 0)
                            {
                                stillfound = true;
                                break;
                            }
                        }
                    }
                    // Such a component is only listed here; the removal itself is registered as an
                    // action below.
                    if (!stillfound)
                    {
                        redundantComponents.Add(comp);
                    }
                }
            }

            //remove all these components
            var actionRemove = ImportAction.Add(rootAction, ImportActionFlags.None,
                "Components to be removed");
            //and also we'll make a new component for each such type
            var actionAdd = ImportAction.Add(rootAction, ImportActionFlags.None,
                "Components to be added");
            // The four group actions are registered even when they end up with no children.
            var actionMerge = ImportAction.Add(rootAction, ImportActionFlags.None,
                 "Components to be migrated");
            var actionUpdate = ImportAction.Add(rootAction, ImportActionFlags.None,
                 "Components to be updated");

            if (redundantComponents.Count > 0)
            {
                foreach (var r in redundantComponents)
                {
                    //capture the component variable, no direct references to sub-actions!
                    var tempR = r;
                    // Each removal is a child of actionRemove, labelled by component name or, if
                    // that is empty, by the short type name. The copy tempR gives each delegate
                    // its own component to remove.
                    ImportAction.Add(actionRemove, ImportActionFlags.OptionalWarningChange,
                        string.IsNullOrEmpty(tempR.Name) ? ShortTypeName(tempR.TypeName) : tempR.Name,
                        delegate
                        { Components.Remove(tempR); });
                }
            }
            // Only the removal actions exist at this point; no loading events or assembly update
            // are registered.
            if (types == null)
            {
                return;
            }
            //here we will filter the TGD ExportedComponents basing on our specific base (e.g. Control or Graph-one-off)

            List<string> exportedTypes = new List<string>();
            // Fallback list of exported full names, checked when a type in the inheritance chain
            // lacks the attribute.
            foreach (Type baseType in BaseControlTypes)
            {
                exportedTypes.Add(baseType.FullName);
            }

            // A double so the progress division below is not integer division; with zero types the
            // loop does not run and nothing is divided.
            double numTypes = types.Count();
            double typesHandled = 0;
            try
            {
                // Registered as an action, so LoadingBegin is raised when the action tree runs,
                // not here.
                ImportAction.Add(rootAction,
                                ImportActionFlags.None, null, () => RaiseEvent(LoadingBegin));
                
                foreach (var t in types)
                {
                    // typesHandled is passed by value at registration, so each action reports its
                    // own position: with 200 types, the action for the 51st gets 50 and reports 25
                    // percent.
                    ImportAction.Add(rootAction,
                                    ImportActionFlags.None, null,
                                    (a) => RaiseEvent(LoadingProgress, a / numTypes * 100,
                                    string.Format(Properties.Localizable.StrLoadingTypes_0_, (int)(100 * (a / numTypes)))),
                                    typesHandled);
                    // Counts every type, visible or not, so progress reaches the end of the array.
                    typesHandled++;
                    // Only public types can become components.
                    if (t.IsVisible)
                    {

                        //consider this type as candidate to be exported
                        //check if it shows the inheritance
                        var theType = t;
                        // Walks from the type up its base classes until one ancestor is exported
                        // or the chain ends at null.
                        while (theType != null)
                        {
                            //set an attribute to mark the exported type
                            var exportAttribute =
                                theType.GetCustomAttributesData().Any(cad => cad.Constructor.ReflectedType.Name== "TGTExportedAttribute" );

                    //if no attribute yet found, look it thru the hardcoded list
                    if (!exportAttribute)
                            {
                                // Only runs when no attribute was found on this level; a match
                                // against Control or ContainerControl marks the whole derived type
                                // as exported.
                                foreach (var expT in exportedTypes)
                                {
                                    if (string.Compare(theType.FullName, expT) == 0)
                                    {
                                        exportAttribute = true;
                                        break;
                                    }
                                }
                            }

                            // The component is always made for the visible type t, not the
                            // ancestor that matched, so a Button subclass becomes its own
                            // component.
                            if (exportAttribute)
                            {
                                //now try to find a component with such name
                                Component comp = null;
                                // Holds the last same-type component whose assembly did not match;
                                // it is only used if no matching component is found.
                                Component oldComp = null; //the same component (the same type) coming from a different assembly
                                foreach (var testC in Components)
                                {
                                    // Matches by full type name; ties are then settled by the
                                    // assembly check below.
                                    if (string.Compare(testC.TypeName, t.FullName) == 0)
                                    {
                                        //if prev. version is Ok, take this component
                                        bool compatibleVersion = false;
                                        if (!updateVersion)
                                        {
                                            //if there is the exact assembly, then only component types will be matched
                                            compatibleVersion = (string.Compare(testC.Assembly, t.Assembly.FullName) == 0);
                                        }
                                        else
                                        {
                                            //if there is another version assembly, then only name will be matched
                                            var compAsmName = new AssemblyName(testC.Assembly);
                                            compatibleVersion = (string.Compare(compAsmName.Name, assemblyName.Name) == 0);
                                        }

                                        // A compatible match ends the search and is updated in
                                        // place rather than replaced.
                                        if (compatibleVersion)
                                        {
                                            comp = testC;
                                            break;
                                        }
                                        else
                                        {
                                            //save prev version
                                            oldComp = testC;
                                        }
                                    }
                                }
                                // No compatible component exists, so a fresh one is built from the
                                // type and resource manager.
                                if (comp == null)
                                {
                                    Component newComp = new Component(this, t, rm);

                                    // Carries over user settings from the older version and
                                    // registers the addition under actionMerge;
                                    // MergePropertiesFromType gets the addition action as its
                                    // parent. The old component itself is not removed here.
                                    if (oldComp != null)
                                    {
                                        //copy some settings from the old component, which are not coming from the property analysis
                                        newComp.Name = oldComp.Name;
                                        newComp.IsUsed = oldComp.IsUsed;
                                        newComp.IsInternal = oldComp.IsInternal;
                                        newComp.IsVisible = oldComp.IsVisible;
                                        newComp.HelpKeyword = oldComp.HelpKeyword;
                                        //take the former name and add to the component

                                        var actionParent = ImportAction.Add<Component>(actionMerge,
                                                        ImportActionFlags.OptionalChange, t.Name,
                                                        (asd) => Components.Add(asd), newComp);
                                        //copy some preprogrammed property stuff as per the new type

                                        newComp.MergePropertiesFromType(oldComp, rm, actionParent);
                                    
                                 }
                                    else
                                    {
                                        //we will add components which are not used even if the new assembly was loaded
                                        //not to make one have lost properties of some previously used components

                                        newComp.IsUsed = false;
                                    // New types are added as unused so importing an assembly does
                                    // not switch on components the configuration never used.
                                    ImportAction.Add<Component>(actionAdd,
                                                        ImportActionFlags.OptionalChange, t.Name,
                                                        (asd) => Components.Add(asd), newComp);
                                }
                                }
                                else
                                {
                                    //load the properties from the pre-programmed object
                                    comp.LoadPropertiesFromType(t, rm, updateVersion, actionUpdate);
                                }
                                // Stops the inheritance walk after the first exported ancestor, so
                                // each type is handled at most once.
                                break;
                            }
                            // Moves one level up; object's base is null, which ends the loop.
                            theType = theType.BaseType;
                        }
                    }
                    //here the loading of type is done
                }

                // Registered after every component action so the assembly list is rebuilt from the
                // final component set.
                ImportAction.Add(rootAction,
                    ImportActionFlags.None, null, UpdateUsedAssemblies);
            }
            finally
            {
                // Registered in finally, so LoadingEnd is still added when the type loop throws.
                ImportAction.Add(rootAction,
                    ImportActionFlags.None, null,  () => RaiseEvent(LoadingEnd));
            }
        }

        //this is a function to become an enum specialist
        public EnumTypeDescriptor RequestEnumTypeDescriptor(string typeName)
        {
            // Returns the descriptor already known under this exact type name, or creates, stores
            // and returns a new one; repeated requests for one name share a single descriptor.
            foreach (var td in Enums)
            {
                if (string.Compare(typeName, td.EnumTypeName) == 0)
                {
                    return td;
                }
            }

            //we didn't find - so need to create a new descriptor
            var ntd = new EnumTypeDescriptor(typeName);
            Enums.Add(ntd);
            return ntd;
        }

        /// <summary>
        /// Run after loading so type-dependent data in each component can use the descriptors read
        /// later in the file.
        /// </summary>
        public void UpdatePropertyTypes()
        {
            //update all the property types in our components
            foreach (var c in Components)
            {
                c.UpdatePropertyTypes();
            }
        }

        /// <summary>
        /// Makes Assemblies equal to the set of distinct Component.Assembly values while keeping
        /// the order of names that stay. Example: components from A and B with Assemblies holding A
        /// and C removes C, keeps A, then adds B.
        /// </summary>
        public void UpdateUsedAssemblies()
        {
            //collect distinct names
            var distinctNames = new HashSet<string>();
            foreach (var c in Components)
            {
                distinctNames.Add(c.Assembly);
            }

            //find if any names are to be removed from the current collection.
            var removeNames = new List<string>();
            // Names still in use are taken out of the set, so only the missing ones remain to be
            // added.
            foreach (var ca in _assemblies)
            {
                if (!distinctNames.Contains(ca))
                    removeNames.Add(ca);
                else
                    distinctNames.Remove(ca);
            }

            //update the collection
            foreach (var rname in removeNames)
                _assemblies.Remove(rname);

            //what's left in the hash, is supposed to be added to the collection
            foreach (string name in distinctNames)
                _assemblies.Add(name);

        }
        /// <summary>
        /// FileMode.Create overwrites an existing file of that name.
        /// </summary>
        public void Save(string fileName)
        {
            using (System.IO.FileStream sw = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
            {
                // The writer is disposed before the file stream, so buffered output is flushed
                // first.
                using (TGDXmlWriter xmlWriter = new TGDXmlWriter(sw))
                {
                    xmlWriter.WriteStartDocument();
                    Save(xmlWriter);
                    xmlWriter.WriteEndDocument();
                }
            }
        }

        /// <summary>
        /// Lets callers choose how each component body is written while this class writes the
        /// grouping elements around it.
        /// </summary>
        public delegate void SaveComponentInXmlDelegate(Component c, IXmlWriter sw);
        /// <summary>
        /// Writes Assemblies, then one Assembly element with a FulName attribute per distinct
        /// assembly, each with a Components element holding one Component element per component.
        /// Components keep their input order within a group.
        /// </summary>
        public static void SaveComponentsInXml(IEnumerable<TGDLib.Component> components, 
            IXmlWriter sw,
            SaveComponentInXmlDelegate saveComponent)
        {
            //we must write the components out in their respective assembly
            var hash = new Dictionary<string, List<Component>>();
            //collect components per assembly
            foreach (var c in components)
            {
                List<Component> list;
                // Groups by the exact assembly full name, so two versions of one assembly form two
                // groups.
                if (hash.TryGetValue(c.Assembly, out list))
                {
                    list.Add(c);
                }
                else
                {
                    list = new List<Component>();
                    list.Add(c);
                    hash[c.Assembly] = list;
                }
            }

            //write out the components grouped
            sw.WriteStartElement(s_keyAssemblies);
            // The order of the groups follows the dictionary's enumeration order.
            foreach (var kvp in hash)
            {
                sw.WriteStartElement(s_keyAssembly);
                sw.WriteAttributeString(s_keyAssemblyFullName, kvp.Key);
                sw.WriteStartElement(TGT.s_KeyComponents);

                // The delegate writes only the inside of the Component element; opening and
                // closing stay here.
                foreach (var comp in kvp.Value)
                {
                    sw.WriteStartElement(s_KeyComponent);
                    saveComponent(comp, sw);
                    sw.WriteEndElement();
                }
                sw.WriteEndElement();
                sw.WriteEndElement();
            }
            sw.WriteEndElement();
        }
        /// <summary>
        /// Writes the whole configuration as one root element. It raises the same LoadingBegin,
        /// LoadingProgress and LoadingEnd events used for loading, and LoadingEnd is raised in
        /// finally even if writing fails.
        /// </summary>
        public void Save(IXmlWriter sw)
        {
            try
            {
                RaiseEvent(LoadingBegin);
                // The root carries the namespace constant; LoadFromStream checks only its name.
                sw.WriteStartElement(s_KeyTGT, s_XSDNamespace);
                sw.WriteAttributeString(s_keyVersionMajor, 1.ToString());
                sw.WriteAttributeString(s_keyVersionMinor, 0.ToString());

                // Empty or whitespace-only notes are not written, so they load back as an empty
                // string.
                if (!string.IsNullOrWhiteSpace(Notes))
                {
                    sw.WriteElementString("Notes", Notes);
                }
                // Components come before TypeDescriptors in the file, which is why Load resolves
                // property types only after reading everything.
                TGT.SaveComponentsInXml(Components, sw, (c, w) => c.Save(w));

                //save the type descriptors in case enums were used, who knows...
                double totalTypes = Enums.Count;
                // Progress is reported before each descriptor is written: with 4 enums it reports
                // 0, 25, 50 and 75, never 100.
                double processed = 0;
                sw.WriteStartElement(s_KeyTypeDescriptors);
                foreach (var td in Enums)
                {
                    RaiseEvent(LoadingProgress, processed / totalTypes * 100,
                        string.Format(Properties.Localizable.StrSavingTypeDescriptors_0_, 
                        (int)(100 * (processed / totalTypes))));
                    processed++;
                    sw.WriteStartElement("EnumDescriptor");
                    td.Save(sw);
                    sw.WriteEndElement();
                }

                sw.WriteEndElement();


                // GlobalVariables and LocalFunctions are written only when not empty;
                // TypeDescriptors is always written, even with no enums.
                if (_globalVariables.Any())
                {
                    sw.WriteStartElement(s_KeyGlobalVariables);
                    foreach (var v in _globalVariables)
                    {
                        sw.WriteStartElement(s_KeyVariable);
                        v.SaveElements(sw);
                        sw.WriteEndElement();
                    }
                    sw.WriteEndElement();
                }

                // The layout writes its own element, which Load reads back under the name
                // "UILayout".
                _uiLayout.WriteToXml(sw);

                if (_localFunctions.Any())
                {
                    sw.WriteStartElement(s_KeyLocalFunctions);
                    foreach (var f in _localFunctions)
                    {
                        sw.WriteStartElement(s_KeyFunction);
                        f.Save(sw);
                        sw.WriteEndElement();
                    }
                    sw.WriteEndElement();
                }

                sw.WriteEndElement();
            }
            finally
            {
                // Raised in finally, so listeners always see the end of the save.
                RaiseEvent(LoadingEnd);
            }
        }

        /// <summary>
        /// OnlyUsed drops components whose IsUsed is false while they are read; All keeps every
        /// component.
        /// </summary>
        public enum LoadMode
        {
            All,
            OnlyUsed
        }
        /// <summary>
        /// Returns a new configuration from the file. Any failure, including a missing file, is
        /// printed to the console and rethrown as an Exception with the original as InnerException.
        /// </summary>
        public static TGT Load(string fileName, LoadMode loadMode)
        {
            try
            {
                // Opened read-only and shared for reading, so other readers can keep the file
                // open.
                using (System.IO.Stream sr = new System.IO.FileStream(
                    fileName, 
                    System.IO.FileMode.Open, 
                    System.IO.FileAccess.Read,
                    System.IO.FileShare.Read))
                {
                    var result = Load(sr, loadMode);
                    sr.Close();
                    return result;
                }
            }
            catch (Exception e)
            {
                Console.Write(e);

                throw new Exception(
                    Properties.Localizable.StrTGTLoadFailed,
                    e);
            }

        }
        /// <summary>
        /// Same as the static Load but fills this instance, so existing event subscribers stay
        /// attached.
        /// </summary>
        public void LoadFromFile(string fileName, LoadMode loadMode)
        {
            // The configuration is emptied before the file is opened, so a file that cannot be
            // opened still leaves it empty.
            Clear();
            try
            {
                using (System.IO.Stream sr = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    this.LoadFromStream(sr, loadMode);
                    
                    sr.Close();
                }
            }
            catch (Exception e)
            {
                Console.Write(e);

                throw new Exception(
                    Properties.Localizable.StrTGTLoadFailed,
                    e);
            }
        }

        //loads the entire configuration from stream
        public static TGT Load(System.IO.Stream fStream, LoadMode loadMode)
        {
            // A new instance has no subscribers, so loading events from this path reach no one.
            TGT config = new TGT();
            config.LoadFromStream(fStream, loadMode);
            return config;
        }
        /// <summary>
        /// Loads the configuration from specified stream
        /// </summary>
        /// <param name="fStream">stream to load from</param>
        /// <param name="loadMode">Load all or only used components</param>
        public void LoadFromStream(System.IO.Stream fStream, LoadMode loadMode)
        {
            // Empties everything first, so a load never merges with earlier content.
            Clear();
            XmlReaderSettings settings = new XmlReaderSettings();
            // Skipping whitespace nodes keeps them from reaching the name switches in the read
            // callbacks.
            settings.IgnoreWhitespace = true;
            using (XmlReader reader = XmlReader.Create(fStream, settings))
            {
                // Skips the XML declaration and comments to reach the root element.
                reader.MoveToContent();
                // The root must be named TGT exactly; anything else throws before any content is
                // read.
                if (!reader.Name.Equals(s_KeyTGT))
                {
                    throw new ApplicationException(Properties.Localizable.StrMissingXMLContent + s_KeyTGT);
                }
                // The reader is disposed after this; with the default settings the stream itself
                // is left open for the caller.
                Load(reader, loadMode);
            }
        }

        public delegate void AddComponentDelegate(Component c);
        /// <summary>
        /// Reads the children of an Assemblies element. Each Assembly child is handed to
        /// ReadComponentAssembly; any other element name returns StopParsing to ReadXmlNode.
        /// </summary>
        public static void LoadComponentsFromXml(XmlReader reader,
            TGT owner, LoadMode loadMode, AddComponentDelegate addComponentHandler)
        {
            reader.ReadXmlNode(null, (XmlReader r) =>
            {
                switch (r.Name)
                {
                    //sub-tags to our component
                    case s_keyAssembly:
                        ReadComponentAssembly(r, owner, loadMode, addComponentHandler);
                        break;
                    default:
                        //unrecognized subtag
                        return XmlNodeReadResult.StopParsing;
                }
                return XmlNodeReadResult.Ok;
            });
        }

        /// <summary>
        /// Reads one Assembly element: the FulName attribute gives the assembly for every Component
        /// inside its Components child. Any other attribute or child name returns StopParsing.
        /// </summary>
        static void ReadComponentAssembly(XmlReader reader, TGT owner, LoadMode loadMode, AddComponentDelegate addComponentHandler)
        {
            // Captured by both callbacks, so the attribute value is visible when components are
            // read.
            string assemblyName = null;
            reader.ReadXmlNode((n, v) => //attribute callback
            {
                switch (n)
                {
                    case s_keyAssemblyFullName:
                        assemblyName = v;
                        break;
                    default:
                        return XmlNodeReadResult.StopParsing;
                }
                return XmlNodeReadResult.Ok;
            },
            (r) => //child-node callback
            {
                switch (r.Name)
                {
                    //sub-tags to our component
                    case s_KeyComponents:
                        r.ReadXmlNode(null, (rr) =>
                        {
                            switch (rr.Name)
                            {
                                case s_KeyComponent:
                                    // A Component element reached before a FulName attribute has
                                    // been read throws rather than creating a component without an
                                    // assembly.
                                    if (string.IsNullOrEmpty(assemblyName))
                                    {
                                        throw new ApplicationException(
                                            Properties.Localizable.StrAssemblyShouldBeKnown);
                                    }

                                    // The component is created with its owner and assembly, then
                                    // fills itself from the element.
                                    var newComponent = new Component(owner, assemblyName);

                                    // Only components whose Load returns true reach the handler,
                                    // which decides whether they are kept.
                                    if (newComponent.Load(rr, loadMode))
                                    {
                                        //register the sub-functions in our object
                                        addComponentHandler(newComponent);
                                    }
                                    break;
                                default:
                                    return XmlNodeReadResult.StopParsing;
                            }

                            return XmlNodeReadResult.Ok;
                        });
                        break;
                    default:
                        return XmlNodeReadResult.StopParsing;
                }

                return XmlNodeReadResult.Ok;
            });
        }

        /// <summary>
        /// Reads the root element's version attributes and children into this instance, then
        /// resolves property types and rebuilds Assemblies. LoadingEnd is raised in finally even if
        /// reading throws.
        /// </summary>
        public void Load(XmlReader reader, LoadMode loadMode)
        {
            //version set to this stream as from 1.0
            int versionMajor = 1;
            // Both stay at 1.0 when the attributes are absent; ReadTypeDescriptorsFromXml receives
            // whatever has been parsed when its element is reached.
            int versionMinor = 0;
            try
            {
                RaiseEvent(LoadingBegin);
                reader.ReadXmlNode((n, v) => //attribute callback
                {
                    switch (n)
                    {
                        case s_keyVersionMajor:
                            // A non-numeric value falls back to the default; only FormatException
                            // is caught, so a number too large for int raises OverflowException
                            // from here.
                            try
                            {
                                versionMajor = int.Parse(v);
                            }
                            catch (FormatException)
                            {
                                versionMajor = 1;
                            }
                            break;
                        case s_keyVersionMinor:
                            try
                            {
                                versionMinor = int.Parse(v);
                            }
                            catch (FormatException)
                            {
                                versionMinor = 0;
                            }
                            break;
                        default:
                            return XmlNodeReadResult.StopParsing;
                    }
                    return XmlNodeReadResult.Ok;
                },
                (r) => //child-node callback
                {
                    // Children may come in any order; each known name is read by its own reader
                    // method, and an unknown name returns StopParsing.
                    switch (r.Name)
                    {
                        //sub-tags to our component
                        case s_keyAssemblies:
                            RaiseEvent(LoadingProgress, 25, Localizable.StrLoadingComponents);
                            LoadComponentsFromXml(r, this, loadMode,
                                (c) =>
                                {
                                    // With OnlyUsed, components that are not marked used are read
                                    // but not added.
                                    if (loadMode != LoadMode.OnlyUsed || 
                                        c.IsUsed)
                                    {
                                        Components.Add(c);
                                    }
                                    });
                            break;
                        case s_KeyTypeDescriptors:
                            // Progress values here are fixed steps (25, 50, 90) rather than a
                            // count of elements.
                            RaiseEvent(LoadingProgress, 50, Localizable.StrLoadingTypeDescriptors);
                            ReadTypeDescriptorsFromXml(r, versionMajor, versionMinor);
                            break;
                        case s_KeyGlobalVariables:
                            ReadGlobalVariables(r);
                            break;
                        case "UILayout":
                            _uiLayout.ReadFromXml(r);
                            break;
                        case s_keyNotes:
                            // A missing text value becomes an empty string, so Notes is never null
                            // after loading.
                            Notes = reader.ReadXmlNodeText() ?? string.Empty;
                            break;

                        case s_KeyLocalFunctions:
                            ReadLocalFunctions(r);
                            break;

                        default:
                            return XmlNodeReadResult.StopParsing;
                        
                    }

                    return XmlNodeReadResult.Ok;
                });
                // Runs once all elements are read, since descriptors follow components in the
                // file.
                RaiseEvent(LoadingProgress, 90, Localizable.StrAnalyzingData);
                UpdatePropertyTypes();
                // The file stores no separate assembly list, so Assemblies is rebuilt from the
                // loaded components.
                UpdateUsedAssemblies();

            }
            finally
            {
                // Raised in finally, so listeners always see the end of the load.
                RaiseEvent(LoadingEnd);
            }
        }

        private void ReadTypeDescriptorsFromXml(XmlReader reader, int versionMajor, int versionMinor)
        {
            // Only major version 1 is read; for any other major version no enums are added.
            if (versionMajor == 1)
            {
                reader.ReadXmlNode(null, (r) =>
                {
                    switch (r.Name)
                    {
                        case "EnumDescriptor":
                            // Each descriptor fills itself from the element and is appended to
                            // Enums in file order.
                            var td = new EnumTypeDescriptor(r.Value);
                            td.Load(r);
                            Enums.Add(td);
                            break;
                        default:
                            //unrecognized tag - back to the caller
                            return XmlNodeReadResult.StopParsing;
                    }
                    return XmlNodeReadResult.Ok;
                });
            }
        }

        void ReadGlobalVariables(XmlReader reader)
        {

            // Each Variable element yields one new Variable, added to GlobalVariables after its
            // content has been parsed; other names return StopParsing.
            reader.ReadXmlNode(null, (r) =>
            {
                switch (r.Name)
                {
                    case s_KeyVariable:
                        {
                            // The content is read through a nested ReadXmlNode whose results come
                            // from v.ParseXmlNode.
                            Variable v = new Variable();
                            r.ReadXmlNode(null, (r1) =>
                            {
                                return v.ParseXmlNode(r);
                            });
                            //add read variables
                            this.GlobalVariables.Add(v);
                        }
                        break;
                    default:
                        //unrecognized tag - back to the caller
                        return XmlNodeReadResult.StopParsing;
                }
                return XmlNodeReadResult.Ok;
            });
        }
        void ReadLocalFunctions(XmlReader reader)
        {
            // Only Function elements are handled; for any other name the callback still returns
            // Ok.
            reader.ReadXmlNode(null, (r) =>
            {
                switch (r.Name)
                {
                    case s_KeyFunction:
                        {
                            //dynamically create a function and read it
                            LocalFunction lf = new LocalFunction();
                            lf.Load(r);
                            // Adding to the list moves the sync counter, so
                            // LocalFunctionsDictionary rebuilds on its next read.
                            this._localFunctions.Add(lf);
                        }
                        break;
                }
                return XmlNodeReadResult.Ok;
            });
        }
        /// <summary>
        /// Removes every component whose assembly full name matches exactly, then rebuilds
        /// Assemblies, which drops the name since no component refers to it any more.
        /// </summary>
        public void RemoveAssembly(string assemblyName)
        {
            // Components are collected first because changing an ObservableCollection during
            // foreach over it throws InvalidOperationException.
            List<Component> toRemove = new List<Component>();
            //create a copy of toRemove list, remove the items one-by-one
            foreach (Component c in this.Components)
            {
                if (string.Compare(assemblyName, c.Assembly) == 0)
                {
                    toRemove.Add(c);
                }
            }

            foreach (Component c in toRemove)
            {
                this.Components.Remove(c);
            }
            this.UpdateUsedAssemblies();
        }

        //find a component by type name, null in case none
        public Component FindComponent(string typeName)
        {
            // Returns the first component with an ordinal match on the full type name, or null
            // when none matches.
            foreach (Component c in this._components)
            {
                if (string.CompareOrdinal(c.TypeName, typeName) == 0)
                {
                    return c;
                }
            }
            return null;
        }

        public Component FindComponent(Type t)
        {
            // Uses the type's full name, so it matches components keyed by namespace-qualified
            // names.
            return FindComponent(t.FullName);
        }
        /// <summary>
        /// Obtain a component property
        /// </summary>
        /// <param name="componentType"></param>
        /// <param name="propertyName"></param>
        /// <param name="bindableOnly"></param>
        /// <returns></returns>
        public Property GetProperty(string componentType, string propertyName, bool bindableOnly)
        {
            // Returns null when no component has this type name; otherwise the component's lookup
            // gives the result, with the fixed second argument true and the caller's bindableOnly.
            var c = FindComponent(componentType);
            if (c != null)
            {
                return c.GetProperty(propertyName, true, bindableOnly);
            }
            return null;
        }

        public Event GetEvent(string componentType, string eventName)
        {
            var c = FindComponent(componentType);
            if (c != null)
            {
                // As with GetProperty, null when the component is unknown, otherwise the
                // component's own lookup with true as second argument.
                return c.GetEvent(eventName, true);
            }
            return null;
        }

        /// <summary>
        /// Checks if a control could be recognized a text input one
        /// </summary>
        /// <param name="controlTypeName"></param>
        /// <returns></returns>
        public bool CheckCanInputText(string controlTypeName)
        {
            // Decided by a case-sensitive name suffix only: "RichTextBox" passes, "textbox" does
            // not, and a null name throws.
            return controlTypeName.EndsWith("TextBox");
        }
        
    }//class TGT
}
