/*
 * Builds HMI pages from TGD definition files. Load opens each file with an XML or a binary reader
 * and walks its form, components and styles sections. For each component it creates or reuses a
 * control, applies page defaults and then the properties, bindings, events, custom variables and
 * styles recorded on the component's metadata. It also turns event action strings into handlers:
 * some by prefix matching, and Exec actions by token analysis, which decides whether an assignment
 * can be evaluated locally or must run on the MC. TGD.UndefinedValue is the shared marker for an
 * undefined value in the expression functions.
 */
namespace Jalvador.HMI.Support {
    using System;
    using System.Windows.Forms;
    using System.Xml;
    using System.Drawing;
    using System.Reflection;
    using Jalvador.TECP;
    using System.Threading;
    using System.Text;
    using Jalvador.HMI.Controls;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using XmlNodeReadResult = Jalvador.BaseLib.XmlNodeReadResult;

    // the responsibility of the parse class contains three areas
    // 1) reading the GUI descriptional file (TGD*.xml)
    // 2) adding the controls to the section and initialising the default values
    // 3) creating the variables and initialising the values

    internal class TGD : IDisposable
    {
        public List<Style> Styles = new List<Style>();
        
        /// <summary>
        /// Both assemblies are loaded once in the static constructor; GetTypeFromName and
        /// ReadComponent use them to resolve type names.
        /// </summary>
        private static Assembly m_WinFormAsm;
        private static Assembly m_DrawingAsm;
        /// <summary>
        /// Null until a form section is read; all later form sections share this one instance.
        /// </summary>
        public FormData m_FormData;
        /// <summary>
        /// Taken from the page manager; every newly created control subscribes to it.
        /// </summary>
        private TVBFocusManager m_FocusManager;
        /// <summary>
        /// Attached to each TVBVKPad created by CreateCustomComponent.
        /// </summary>
        private CommandStreamHandler m_WriteChannel;

        /// <summary>
        /// Set when a loaded file name ends in '$' and the licence handle is 0 or more; once true,
        /// it stays true for later files.
        /// </summary>
        public bool m_ProtectedContent = false;
        /// <summary>
        /// A unique marker compared by reference, for example in LocalVariable.SetValue; it is
        /// distinct from null.
        /// </summary>
        public static readonly object UndefinedValue = new UndefinedValueObject();

        static TGD()
        {
            // Loaded by full assembly name so that GetTypeFromName can search both assemblies.
            m_WinFormAsm = System.Reflection.Assembly.Load("System.Windows.Forms, Version=2.0.50727.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
            m_DrawingAsm = System.Reflection.Assembly.Load("System.Drawing, Version=2.0.50727.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
        }

        /// <summary>
        /// Lookup order: Type.GetType, which covers assembly-qualified names and types in mscorlib
        /// or the calling assembly, then System.Drawing, then System.Windows.Forms. Returns null
        /// when none of them knows the name.
        /// </summary>
        public static Type GetTypeFromName(string typeName)
        {
            // try original name
            return System.Type.GetType(typeName) ?? m_DrawingAsm.GetType(typeName) ?? m_WinFormAsm.GetType(typeName);
        }

        /// <summary>
        /// The focus manager is taken from the page manager, and the write channel is kept for
        /// virtual keypads; FormData is created on demand by Load.
        /// </summary>
        internal TGD(PageManager pageManager, CommandStreamHandler z_WriteChannel)
        {
            this.m_FocusManager = pageManager.FocusManager;

            this.m_FormData = null;

            this.m_WriteChannel = z_WriteChannel;
        }


        /// <summary>
        /// Reads the children of a binding element. When a child is absent, the defaults are an
        /// empty source, a refresh time of 500, ReadWrite mode and a null write event.
        /// </summary>
        public static void ReadBindingData(IJalvadorXmlReader reader, out string z_mcsource, out int z_refreshtime, out PropBinding.BindingMode z_mode, out string z_writeEvent)
        {
            string mcsource = string.Empty;
            string writeEvent = null;
            int refreshtime = 500;
            PropBinding.BindingMode mode = PropBinding.BindingMode.ReadWrite;
            
            reader.ReadXmlNode(
                null,
                delegate(IJalvadorXmlReader r)
                {
                    switch(r.Name)
                    {
                        default:
                            TelteRix.WriteLine("Binding data <{0}> is unknown", r.Name);
                            return XmlNodeReadResult.Unknown;
                        case "mcsource":
                            mcsource = reader.ReadString();
                            break;
                        case "refreshtime":
                            // A non-numeric refreshtime throws a FormatException out of this
                            // method; nothing here catches it.
                            refreshtime = int.Parse(reader.ReadString());
                            break;
                        case "mode":
                        {
                            // An empty mode element keeps ReadWrite. An unknown mode name is
                            // logged and also keeps the previous mode, because Enum.Parse, which
                            // ignores case here, throws before the assignment.
                            if (reader.IsEmptyElement)
                                break;
                            string value = null;
                            try
                            {
                                value = reader.ReadString();
                                mode = (PropBinding.BindingMode)Enum.Parse(typeof(PropBinding.BindingMode), value, true);
                            }
                            catch
                            {
                                TelteRix.WriteLine("Unknown binding mode: {0}", value);
                            }
                            break;
                        }
                        case "write_event":
                            writeEvent = reader.ReadString();
                            break;
                    }
                    return XmlNodeReadResult.Parsed;
                },
                null
            );

            // remove comments from binding string
            if(!string.IsNullOrEmpty(mcsource))
            {
                // The source is cut at the index that FindCommentSuffix reports; a negative index
                // means no comment, and the source is kept whole.
                int commentStart = ExprParser.FindCommentSuffix(mcsource, 0);
                if(commentStart >= 0)
                    mcsource = mcsource.Substring(0, commentStart);
            }

            z_mcsource = mcsource;
            z_refreshtime = refreshtime;
            z_mode = mode;
            z_writeEvent = writeEvent;
        }

        /// <summary>
        /// Reads a binding and registers it on the component's metadata. An empty source is
        /// reported as a problem and no binding is added. ReadWrite mode without a write_event is
        /// only logged, and the binding is still added.
        /// </summary>
        public static void ReadBinding(IJalvadorXmlReader reader, ComponentMetadata context, string z_Property)
        {
            object target = context.Component;

            string mcsource;
            string writeEvent;
            int refreshtime;
            PropBinding.BindingMode mode;
            
            ReadBindingData(reader, out mcsource, out refreshtime, out mode, out writeEvent);
            
            if(TelteRix.IsLogging(JalvadorLogFlags.verbose))
            {
                TelteRix.WriteLine("Binding {0} Prop='{1}' to '{2}' refresh time={3}",
                     target, z_Property, mcsource, refreshtime);
            }

            if(string.IsNullOrEmpty(mcsource))
            {
                ProblemReport.AddMsgAndLog(target, string.Format("Empty binding source specified for '{0}' property", z_Property));
                return;
            }

            if(mode == PropBinding.BindingMode.ReadWrite && string.IsNullOrEmpty(writeEvent))
            {
                TelteRix.WriteLine(string.Format("No binding write_event specified for '{0}' property", z_Property));
            }

            context.AddBinding(mcsource, z_Property, mode, writeEvent);
        }

        /// <summary>
        /// Files are read in order into the same page, and each must have a root TGD element or an
        /// ApplicationException is thrown. Any exception is logged and rethrown, so a failing file
        /// stops the remaining ones.
        /// </summary>
        public void Load(Page page, List<string> z_FileNames, int licenceHandle)
        {
            try
            {
                // Load all Page Definitions from array
                foreach(string curFileName in z_FileNames)
                {
                    TelteRix.WriteLine("Reading {0}", curFileName);
                    
                    // A name ending in '$' counts as protected content only with a licence handle
                    // of 0 or more.
                    if(curFileName.EndsWith("$", StringComparison.OrdinalIgnoreCase) && licenceHandle >= 0)
                        m_ProtectedContent = true;

                    // Files ending in ".TGD", in any case, are parsed as XML; any other name goes
                    // to BinTGDReader with the licence handle.
                    using(IJalvadorXmlReader reader = curFileName.EndsWith(".TGD", StringComparison.OrdinalIgnoreCase) ?
                        (IJalvadorXmlReader)new XmlTGDReader(curFileName) : new BinTGDReader(curFileName, licenceHandle))
                    {
                        if(reader.Name.Equals("TGD", StringComparison.Ordinal))
                        {
                            reader.ReadXmlNode(
                                null,
                                delegate(IJalvadorXmlReader r)
                                {
                                    switch(r.Name)
                                    {
                                        case "form":
                                        {
                                            // Form sections in several files share one FormData.
                                            // Each ReadXml clears the geometry and colour first,
                                            // but keeps the bindings refresh period.
                                            if(m_FormData == null)
                                                m_FormData = new TGD.FormData();
                                            
                                            m_FormData.ReadXml(reader, page, this);
                                            break;
                                        }
                                        case "components":
                                        {
                                            // Top-level components are read with the page's own
                                            // metadata as their container.
                                            ReadHierarchy(reader, ControlMetadata.GetMetadata(page));
                                            break;
                                        }
                                        case "styles":
                                        {
                                            ReadStyles(reader, ControlMetadata.GetMetadata(page));
                                            break;
                                        }
                                        default:
                                            TelteRix.WriteLine("FormData: <{0}> is unknown", r.Name);
                                            return XmlNodeReadResult.Unknown;
                                    }

                                    return XmlNodeReadResult.Parsed;                                    
                                },
                                null);
                        }
                        else
                        {
                            reader.Close();
                            throw new ApplicationException(string.Format("Expected TGD tag in file {0}", curFileName));
                        }
                    }
                }
            }
            catch(Exception e)
            {
                TelteRix.WriteLine(e);
                throw;
            }			
        }

        /// <summary>
        /// Searches only the immediate children, comparing names ordinally without regard to case.
        /// The first match wins, and null means none matched.
        /// </summary>
        public static Control FindControl(Control.ControlCollection collection, string name)
        {
            foreach(Control c in collection)
            {
                if(string.Compare(c.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                    return c;
            }

            return null;
        }


        /// <summary>
        /// Each component read is added to the context control's Controls. Pre-created controls
        /// come back null from ReadComponent and are not added again.
        /// </summary>
        private void ReadHierarchy(IJalvadorXmlReader reader, ControlMetadata context)
        {
            reader.ReadXmlNode(
                null,
                delegate(IJalvadorXmlReader r)
                {
                    switch(r.Name)
                    {
                        case "component":
                            Control control = ReadComponent(reader, context);
                            if(control != null)
                            {
                                context.Control.Controls.Add(control);
                                // ReadComponent returns after the component's properties are
                                // applied, so a grid cell records its size as read from the file
                                // as its base size.
                                IGridCell gc = control as IGridCell;
                                if(gc != null)
                                    gc.BaseSize = control.Size;
                            }
                            break;
                        default:
                            TelteRix.WriteLine("FormData: <{0}> is unknown", r.Name);
                            return XmlNodeReadResult.Unknown;
                    }

                    return XmlNodeReadResult.Parsed;
                },
                null);
        }

        /// <summary>
        /// Child elements are handled in document order, so type must come before name, and name
        /// before properties, events, variables, styles and components. controlData stays null
        /// until a name element, or one of the pre-created cases, sets it.
        /// </summary>
        private Control ReadComponent(IJalvadorXmlReader reader, ControlMetadata container)
        {
            ControlMetadata controlData = null;
            bool isPreCreatedControl = false;

            Control control = null;
            Type controlType = null;

            reader.ReadXmlNode(
                null,
                delegate(IJalvadorXmlReader r)
                {
                    switch(r.Name)
                    {
                        case "type":
                        {
                            string typeStr = reader.ReadString();
                            // The editor control type is mapped onto the container itself instead
                            // of a new child. controlType is still null here, so SetDefaultValues
                            // falls back to the container's runtime type. The method then returns
                            // null so the container is not added again.
                            if(string.CompareOrdinal(typeStr, "Jalvador.HMIComponents.Editor.HMIEditorControl") == 0)
                            {
                                control = container.Control;
                                controlData = container;
                                isPreCreatedControl = true;
                                SetDefaultValues(control, controlType, container);
                                break;
                            }

                            // The virtual keyboard reuses the page's popup keyboard. Its metadata
                            // is fetched or created now, because the name element skips that step
                            // for pre-created controls.
                            if(typeStr == typeof(Jalvador.HMI.Controls.TVBVirtKeyBoard).FullName)
                            {
                                control = container.Page.PopupKeyboard;
                                controlType = control.GetType();
                                controlData = container.GetOrCreateChild(control);
                                isPreCreatedControl = true;
                                break;
                            }

                            // Type lookup order: the executing assembly through
                            // CreateCustomComponent, then System.Windows.Forms. If neither knows
                            // the name, a TVBUnknown placeholder is used, and SetDefaultValues
                            // then uses the placeholder's own type.
                            control = CreateCustomComponent(typeStr, out controlType);
                            if(control == null)
                                controlType = m_WinFormAsm.GetType(typeStr);

                            if(controlType == null)
                            {
                                TVBUnknown tvbUnkown = new TVBUnknown();
                                tvbUnkown.Message = "Unsupported";
                                control = tvbUnkown;
                                TelteRix.WriteLine("Unsupported control type: {0} replaced by TVBUnknown", typeStr);
                            }
                            else if(control == null)
                                control = (Control)Activator.CreateInstance(controlType);

                            SetDefaultValues(control, controlType, container);
                            // The mouse-down and focus subscriptions are attached only to controls
                            // created here; both pre-created cases leave the switch earlier.
                            control.MouseDown += new MouseEventHandler(container.Page.Manager.OnControl_MouseDown);
                            
                            m_FocusManager.Subscribe(control);
                            break;
                        }
                        case "name":
                            if(reader.IsEmptyElement)
                                return XmlNodeReadResult.Unknown;
                            // For a new control, the name is assigned first, then metadata is
                            // fetched or created for it under the container. Later children use
                            // that metadata.
                            string name = reader.ReadString();
                            if(!isPreCreatedControl)
                            {
                                control.Name = name;
                                controlData = container.GetOrCreateChild(control);
                            }
                            break;
                        case "properties":
                            ReadProperties(reader, controlData);
                            break;
                        case "events":
                            ReadEvents(reader, controlData);
                            break;
                        case "variables":
                            ReadVariables(reader, controlData);
                            break;
                        case "styles":
                            ReadStyles(reader, controlData);
                            break;
                        case "components":
                            ReadHierarchy(reader, controlData);
                            break;

                        // Assembly elements are returned as Unknown without logging.
                        case "assembly":
                            return XmlNodeReadResult.Unknown;
                        default:
                            TelteRix.WriteLine("ReadComponent <{0}> is unknown", r.Name);
                            return XmlNodeReadResult.Unknown;
                    }

                    return XmlNodeReadResult.Parsed;
                },
                null);

            // Sleep(0) gives up the rest of the thread's time slice to other ready threads after
            // each component.
            System.Threading.Thread.Sleep(0);
                    
            return isPreCreatedControl? null: control;
        }

        /// <summary>
        /// Applies the setters registered in the page's Defaults for this exact type; a missing
        /// entry means no defaults. A default registered for a base type is not applied to a
        /// derived type.
        /// </summary>
        private static void SetDefaultValues(object component, Type componentType, ComponentMetadata ownerContext)
        {
            if(componentType == null)
                componentType = component.GetType();

            List<PropSetter> propSettersByType;
            if(ownerContext.Page.Defaults.TryGetValue(componentType, out propSettersByType))
            {
                foreach(PropSetter propSetter in propSettersByType)
                    propSetter.ApplyTo(component, ownerContext);
            }
        }

        /// <summary>
        /// Events without a name or without actions are dropped by ReadEvent; the rest are added to
        /// the component's metadata.
        /// </summary>
        private static void ReadEvents(IJalvadorXmlReader reader, ComponentMetadata componentData)
        {
            object controlInstance = componentData.Component;
            Type componentType = controlInstance.GetType();

            reader.ReadXmlNode(
                null,
                delegate(IJalvadorXmlReader r)
                {
                    switch(r.Name)
                    {
                        case "event":
                            EventData e = ReadEvent(reader);
                            if(e != null)
                                componentData.AddEvent(e);
                        
                            break;
                        default:
                            TelteRix.WriteLine("Event field: <{0}> is unknown", r.Name);
                            return XmlNodeReadResult.Unknown;
                    }

                    return XmlNodeReadResult.Parsed;
                },
                null);
        }

        /// <summary>
        /// Reads one event: the exec_timeout attribute, the name and the list of action strings. A
        /// timeout that does not parse as uint is logged and stays 0.
        /// </summary>
        public static EventData ReadEvent(IJalvadorXmlReader reader)
        {
            string name = null;
            List<string> actions = null;
            uint timeout = 0;

            reader.ReadXmlNode(
                delegate(string n, string v)
                {
                    if (n == "exec_timeout")
                    {
                        try
                        {
                            timeout = uint.Parse(v);
                        }
                        catch
                        {
                            TelteRix.WriteLine(string.Format("{0} value not valid:{1}", n, v));
                        }

                        return XmlNodeReadResult.Parsed;
                    }

                    TelteRix.WriteLine(string.Format("Attribute {0} is unknown", n));
                    return XmlNodeReadResult.Unknown;
                },
                delegate(IJalvadorXmlReader r)
                {
                    switch(r.Name)
                    {
                        case "name":
                            name = reader.ReadString();
                            break;
                        case "actions":
                            reader.ReadXmlNode(
                                null,
                                delegate(IJalvadorXmlReader r1)
                                {
                                    switch(r1.Name)
                                    {
                                        case "action":
                                            string actionStr = reader.ReadString();
                                            // The list is created only when the first action
                                            // arrives, so an actions element with no action
                                            // children leaves it null and the event is dropped.
                                            if(actions == null)
                                                actions = new List<string>();
                                            actions.Add(actionStr);
                                            break;
                                        default:
                                            TelteRix.WriteLine(string.Format("Action <{0}> is unknown", r1.Name));
                                            return XmlNodeReadResult.Unknown;
                                    }
                                    return XmlNodeReadResult.Parsed;
                                }, null
                            );
                            break;
                        default:
                            TelteRix.WriteLine(string.Format("Event <{0}> is unknown", r.Name));
                            return XmlNodeReadResult.Unknown;
                    }

                    return XmlNodeReadResult.Parsed;
                },
                null);

            if(string.IsNullOrEmpty(name))
            {
                TelteRix.WriteLine("Event with missing 'name' is ignored");
                return null;
            }

            if(actions == null)
            {
                TelteRix.WriteLine(string.Format("Event '{0}' with no actions is ignored", name));
                return null;
            }

            return new EventData(name, actions, timeout);
        }

        /// <summary>
        /// Picks the handler by a case-insensitive prefix. Each number passed on is that prefix's
        /// length: 9 for "GOTOPAGE;", 11 for "ShowMsgBox;" and 13 for "ShowTopPanel;". Parsing
        /// therefore starts just after the semicolon. Any exception, including an unknown prefix,
        /// is reported as a problem, and null is returned.
        /// </summary>
        public static EventHandlerBase EventActionHandlerFromString(string actionString, ComponentMetadata controlData, uint extraTimeout)
        {
            try
            {
                if(actionString.StartsWith("GOTOPAGE;", StringComparison.OrdinalIgnoreCase))
                    return new GotoPageEventHandler(actionString, 9, -1, controlData, extraTimeout);
                
                if(actionString.StartsWith("VS;", StringComparison.OrdinalIgnoreCase))
                {
                    // VS;dest;name. For "VS;A/b;X" the semicolon found from index 3 is at 6, so
                    // dest spans indexes 3 to 5 ("A/b") and the name is the rest ("X").
                    int indexOfSemicolon1 = actionString.IndexOf(';', 3);
                    if(indexOfSemicolon1 < 0)
                        TGDParseException.ThrowInvalidAction(actionString, controlData);

                    // Control/Form name + property name combined by '/' eg. FixKeypad/KeypadDest.value
                    int plen;
                    IDataPoint dest = Operation.CreateWritableDataPoint(actionString, 3, indexOfSemicolon1-3, controlData, out plen, false, extraTimeout);
                    if(dest == null)
                        TGDParseException.ThrowInvalidAction(actionString, controlData);
                    
                    string destName = actionString.Substring(indexOfSemicolon1 + 1, actionString.Length - indexOfSemicolon1 - 1);
                    return new VSEventHandler(dest, destName);
                }

                if(actionString.StartsWith("Exec;", StringComparison.OrdinalIgnoreCase))
                {
                    return EventActionHandlerFromExecString(actionString, 5, controlData, extraTimeout);
                }
 
                if(actionString.StartsWith("OpenKeyPad;", StringComparison.OrdinalIgnoreCase))
                {
                    // OpenKeyPad;keypad;rest. The keypad name is the text from index 11 up to the
                    // next semicolon. The full string is passed on with the index just after that
                    // semicolon.
                    int separatorInd = actionString.IndexOf(';', 11);
                    if(separatorInd < 0)
                        TGDParseException.ThrowInvalidAction(actionString, controlData);

                    return new OpenKeypadEventHandler(actionString.Substring(11, separatorInd-11),
                        actionString, separatorInd+1, -1, controlData, extraTimeout);
                }
                
                if(actionString.StartsWith("ShowMsgBox;", StringComparison.OrdinalIgnoreCase))
                    return OpenPopupEventHandler.FromString(actionString, 11, TVBPanel.PanelBehavior.MessageBox, controlData, extraTimeout);
                
                if(actionString.StartsWith("ShowMenu;", StringComparison.OrdinalIgnoreCase))
                    return OpenPopupEventHandler.FromString(actionString, 9, TVBPanel.PanelBehavior.Menu, controlData, extraTimeout);

                if(actionString.StartsWith("ShowTopPanel;", StringComparison.OrdinalIgnoreCase))
                    return OpenPopupEventHandler.FromString(actionString, 13, TVBPanel.PanelBehavior.OnTop, controlData, extraTimeout);

                if(actionString.StartsWith("CloseMsgBox;", StringComparison.OrdinalIgnoreCase))
                    return CloseEventHandler.FromString(actionString, 12, controlData, extraTimeout);

                if(actionString.StartsWith("Statement;", StringComparison.OrdinalIgnoreCase))
                {
                    // A Statement runs from index 10 up to a comment marker, or to the end of the
                    // string.
                    const int startInd = 10;
                    int commentInd = ExprParser.FindCommentSuffix(actionString, startInd);
                    int len = (commentInd >= 0? commentInd: actionString.Length) - startInd;

                    return StatementEventHandler.FromString(actionString, startInd, len, controlData, extraTimeout);
                }

                // Thrown only to reach the catch below, which reports it and returns null.
                throw new TGDParseException(controlData, "Unknown event action: {0}", actionString);
            }
            catch(Exception e)
            {
                ProblemReport.AddMsgAndLog(controlData, string.Format("Event handler '{0}' error: {1}", actionString, e.Message));
            }

            return null;
        }

        //
        // returns:
        // result.operations - total number of operators in the given string
        // result.localOnlyFunctions - number of local functions that do not require MCs execution
        // result.mcSource - number of functions or arrays from MC
        // result.uiProps - number of functions or arrays from Controller or UI
        // result.constants - number of functions or arrays that are constants
        //
        // if you have operations - it's not a MCSource
        // if you have functions - it's a MCExecData
        // if you don't have functions and have only one UIProp - it's a UIPROP
        // if you don't have operators and functions, but have UIProp and constants - its's either Constant or operation
        // if you don't have functions, only one UIProp and operators - it's an uiprop op
        //
        struct AnalisysResult
        {
            public int constants;
            public int formatStrings;
            public int mcSource;
            public int uiProps;
            public int operations;
            public int localOnlyFunctions;
            public int allTokens;
            /// <summary>
            /// Span of the first token that reaches the end of the loop body. Local-only function
            /// calls raise allTokens without setting it.
            /// </summary>
            public Segment firstToken;
        }

        /// <summary>
        /// Splits expr[start, start+length) into tokens and adds their counts to result, recursing
        /// into bracket groups and function arguments. Returns false for input that does not split
        /// into tokens, a missing argument list, or a local function with too many or too few
        /// arguments. It returns true only when NextToken ends by returning 0.
        /// </summary>
        private static bool AnalyzeExpression(string expr, int start, int length, ref AnalisysResult result)
        {
            ExprParser.TokenParsedData data = new ExprParser.TokenParsedData();

            int end = start+length;
            int ind = start;
            int tokenLen;
            while((tokenLen = ExprParser.NextToken(expr, ind, end, false, ref data)) > 0)
            {
                ind += tokenLen;
                if(data.token == ExprParser.Code.FuncCall)
                {
                    int minArgs;
                    int maxArgs;
                    // Only the name span is passed to DetectLocalFunc, which also returns the
                    // minimum and maximum argument counts.
                    LocalFunc localFunc = ExprParser.DetectLocalFunc(expr, data.span1.start, data.span1.length, out minArgs, out maxArgs);
                    
                    // local function: no need to execute the command on the MC.
                    if(localFunc != LocalFunc.Unknown)
                    {
                        // Functions at or above the _LOCAL_ONLY_ marker run entirely locally and
                        // are counted. Known functions below it have their arguments analysed but
                        // are not counted in any category.
                        if(localFunc >= LocalFunc._LOCAL_ONLY_)
                        {
                            ++result.localOnlyFunctions;
                            ++result.allTokens;
                        }
                        // The token after the name must be the bracketed argument list; true is
                        // passed when minArgs or maxArgs is 0.
                        tokenLen = ExprParser.NextToken(expr, ind, end, maxArgs==0 || minArgs==0?true:false, ref data);
                        ind += tokenLen;
                        if(data.token != ExprParser.Code.Brackets)
                            return false;
                        
                        Utilities.TrimSpaces(expr, ref data.span1.start, ref data.span1.length);

                        int nextStart = data.span1.start;
                        int nextEnd = nextStart + data.span1.length;
                        int commaInd = 0;

                        int numOfArgs = 0;
                        // Each top-level comma splits off an argument, which is analysed
                        // recursively; finding more arguments than maxArgs fails.
                        while((commaInd = Utilities.MatchCommaInBracket(expr, nextStart, nextEnd-nextStart, true)) >= 0)
                        {
                            if(numOfArgs >= maxArgs)
                                return false;
                            
                            if(!AnalyzeExpression(expr, nextStart, commaInd-nextStart, ref result))
                                return false;
                            
                            ++numOfArgs;
                            nextStart = commaInd+1;
                        }

                        if(commaInd >= 0 && numOfArgs == maxArgs)
                            return false;
                        
                        // executing the last part
                        if(nextStart < nextEnd && numOfArgs < maxArgs)
                        {
                            // The text after the last comma is the final argument. For example,
                            // f(a, b) with maxArgs 2 analyses a in the loop and b here, for a
                            // count of 2.
                            if(!AnalyzeExpression(expr, nextStart, nextEnd-nextStart, ref result))
                                return false;

                            ++numOfArgs;
                        }

                        // The count must lie in [minArgs, maxArgs]. Empty brackets give 0, which
                        // passes only when minArgs is 0.
                        if(numOfArgs >= minArgs && numOfArgs <= maxArgs)
                            continue;
                        
                        // number of parameters doesn't fall into the range specified in the table
                        return false;
                    }
                    
                    // Function names unknown to DetectLocalFunc are counted as MC sources.
                    ++result.mcSource;
                }

                // deal with MCSource first to avoid MachineControl issues
                if(ExprParser.IsMCSource(data.token))
                {
                    ++result.mcSource;
                }
                else if(data.token == ExprParser.Code.CONST)
                {
                    ++result.constants;
                }
                else if(data.token == ExprParser.Code.FormatString)
                {
                    ++result.formatStrings;
                }
                else if(data.token == ExprParser.Code.UIProp)
                {
                    ++result.uiProps;
                }
                else if(data.token == ExprParser.Code.Operation)
                {
                    ++result.operations;
                }
                else if(data.token == ExprParser.Code.Brackets)
                {
                    // A bracket group is analysed recursively and is not counted as a token
                    // itself.
                    if(!AnalyzeExpression(expr, data.span1.start, data.span1.length, ref result))
                        return false;

                    continue;
                }
                // first token is considered any token, not just a function
                if(result.allTokens == 0)
                    result.firstToken = data.span1;
                
                ++result.allTokens;
            }

            // A negative token length means the rest could not be split into tokens, so the
            // analysis fails.
            return tokenLen == 0;
        }

        /// <summary>
        /// Recognises local actions written as calls, keyed on the upper-case form of the first
        /// non-space character. Returns null when nothing matches, so the caller tries other forms.
        /// </summary>
        private static EventHandlerBase LocalEventActionHandlerFromExecString(string exec, int start, int end, ComponentMetadata controlData, uint extraTimeout)
        {
            start += Utilities.CountSpaces(exec, start, end-start);

            int argsStart;
            char c = char.ToUpper(exec[start], System.Globalization.CultureInfo.InvariantCulture);
            
            if (c == 'G')
            {
                // DetectPattern returns a positive index on a match, which is passed on as the
                // start of the arguments.
                if ((argsStart = ExprParser.DetectPattern(exec, start, end - start, "GotoPage*(", true)) > 0)
                    return GotoPageEventHandler.FromExpression(exec, argsStart, end, controlData, extraTimeout);
            }

            if (c == 'O')
            {
                if ((argsStart = ExprParser.DetectPattern(exec, start, end - start, "OpenKeyPad*(", true)) > 0)
                    return OpenKeypadEventHandler.FromExpression(exec, argsStart, end, controlData, extraTimeout);
            }

            if (c == 'C')
            {
                // CloseMsgBox needs no parenthesis. The 11 is the keyword's length, and the bounds
                // check keeps the comparison within end.
                if (start + 11 <= end && string.Compare(exec, start, "CloseMsgBox", 0, 11, StringComparison.OrdinalIgnoreCase) == 0)
                    return CloseEventHandler.FromExpression(exec, start+11, end, controlData, extraTimeout);
            }

            if (c == 'S')
            {
                if ((argsStart = ExprParser.DetectPattern(exec, start, end - start, "ShowMsgBox*(", true)) > 0)
                    return OpenPopupEventHandler.FromExpression(exec, argsStart, end, TVBPanel.PanelBehavior.MessageBox, controlData, extraTimeout);

                if ((argsStart = ExprParser.DetectPattern(exec, start, end - start, "ShowMenu*(", true)) > 0)
                    return OpenPopupEventHandler.FromExpression(exec, argsStart, end, TVBPanel.PanelBehavior.Menu, controlData, extraTimeout);

                if ((argsStart = ExprParser.DetectPattern(exec, start, end - start, "ShowTopPanel*(", true)) > 0)
                    return OpenPopupEventHandler.FromExpression(exec, argsStart, end, TVBPanel.PanelBehavior.OnTop, controlData, extraTimeout);
            }

            // local function call could look like:
            // var = lc*luaChunk(ps = 6, time = 3000)
            if (c == 'L')
            {
                // CompareOrdinal is case-sensitive, so only a lower-case "lc" prefix is taken;
                // "LC" passes the 'L' test but fails here.
                if(string.CompareOrdinal(exec, start, "lc", 0, 2) == 0)
                {
                    int minPars;
                    int maxPars;
                    int keywordLen = Utilities.GetKeywordLength(exec, start, end-start);
                    LocalFunc localFunc = ExprParser.DetectLocalFunc(exec, start, keywordLen, out minPars, out maxPars);
                    // Only names that DetectLocalFunc knows produce a FunctionCallHandler over the
                    // whole range.
                    if(localFunc != LocalFunc.Unknown)
                    {
                        return FunctionCallHandler.FromExpression(exec, start, end, controlData, extraTimeout);
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Tries, in order: local call forms, a statement handler, then analysis as an assignment.
        /// Whenever the text does not fit a simpler form, it falls back to ExecEventHandler over
        /// the string from start.
        /// </summary>
        internal static EventHandlerBase EventActionHandlerFromExecString(string exec, int start, ComponentMetadata context, uint extraTimeout)
        {
            IDataPoint dest = null;

            ExprParser.TokenParsedData destData = new ExprParser.TokenParsedData();
            ExprParser.TokenParsedData otherData = new ExprParser.TokenParsedData();

            int opStart = start;
            int propLen;
            int commentInd = ExprParser.FindCommentSuffix(exec, start);

            // A comment at the very start leaves nothing to execute, so no handler is made.
            if (commentInd == start)
            {
                TelteRix.WriteLine(JalvadorLogFlags.verbose, "Comment only action - " + exec.Substring(start));
                return null;
            }
            
            // end excludes any trailing comment from all the parsing that follows.
            int end = commentInd >= 0? commentInd: exec.Length;

            EventHandlerBase retVal = LocalEventActionHandlerFromExecString(exec, start, end, context, extraTimeout);
            if (retVal != null)
                return retVal;

            // if we cannot create a statement handler, we try to proceed with the rest of routines
            retVal = StatementEventHandler.FromString(exec, start, end - start, context, extraTimeout);
            if (retVal != null)
                return retVal; 

            // The first token is the candidate destination. No token, an error token, or a token
            // that carries an operator sends the action to the generic handler.
            int len = ExprParser.NextToken(exec, opStart, end, false, ref destData);
            if (len <= 0 || destData.token == ExprParser.Code.Error || destData.op != null)
                return new ExecEventHandler(exec, start, context, extraTimeout);

            opStart += len;
            
            // TABLE destinations always use the generic handler.
            if (destData.token == ExprParser.Code.TABLE)
                return new ExecEventHandler(exec, start, context, extraTimeout);

            int opLen = ExprParser.NextToken(exec, opStart, end, false, ref otherData);
            // The second token must be an operation such as '=' or '.'; anything else falls back.
            if (opLen <= 0 || otherData.token != ExprParser.Code.Operation)
                return new ExecEventHandler(exec, start, context, extraTimeout);

            opStart += opLen;
            
            ExprParser.OpInfo op;

            // Bit assignment has the form prop . bit = expr. The bit is an integer constant or a
            // UI property, and '=' must follow. The result is an Operation over the property and
            // the bit, which becomes the destination.
            if (otherData.op.m_strBAS == ".")
            {
                // This is bit accessor - we allow for only UIProp on the left side to keep it simple
                if (destData.token != ExprParser.Code.UIProp)
                {
                    return new ExecEventHandler(exec, start, context, extraTimeout);
                }

                // The '.' is parsed again from its span to get its OpInfo.
                op = ExprParser.OpInfo.ParseOperation(exec, otherData.span1.start, out propLen);
                if (op == null)
                {
                    throw new TGDParseException(context, String.Format("Failed to parse bit access operation: {0}", exec));
                }

                ExprParser.TokenParsedData bitData = new ExprParser.TokenParsedData();
                int bitLen = ExprParser.NextToken(exec, opStart, end, false, ref bitData);
                if (bitLen <= 0 || bitData.token == ExprParser.Code.Error)
                {
                    throw new TGDParseException(context, String.Format("Failed to parse bit accessor: {0}", exec));
                }

                IDataPoint bit = null;
                switch (bitData.token)
                {
                    case ExprParser.Code.CONST:
                        bit = ConstData.FromString(exec, bitData.span1.start, bitData.span1.length, out propLen);
                        break;
                    case ExprParser.Code.UIProp:
                        bit = context.ParsePropDataPoint(exec, bitData.span1.start, bitData.span1.length, out propLen);
                        break;
                    default:
                        throw new TGDParseException(context, String.Format("Bit accessor should be integer constant or UI property reference: {0}",  exec));
                }

                opStart = opStart + bitLen;

                ExprParser.TokenParsedData assignData = new ExprParser.TokenParsedData();
                int assignLen = ExprParser.NextToken(exec, opStart, end, false, ref assignData);
                if (assignLen <= 0 || assignData.token != ExprParser.Code.Operation || assignData.op.m_strBAS != "=")
                {
                    throw new TGDParseException(context, String.Format("Expecting assignment to a bit of UI property: {0}", exec));
                }

                opStart = opStart + assignLen;

                // The property is looked up by name only after the whole bit pattern has been
                // checked.
                IDataPoint uiProp = context.GetPropDataPointByName(exec, destData.span1.start, destData.span1.length);
                if (uiProp == null)
                {
                    TGDParseException.ThrowReferencedItemNotFound(exec.Substring(destData.span1.start, destData.span1.length), context);
                }

                Operation bitOp = new Operation();
                bitOp.Set(uiProp, bit, op);

                dest = bitOp;
            }

            // Assignments, and bit targets built above, continue here; every other operation falls
            // through to the generic handler.
            if (otherData.op.m_strBAS == "=" || dest != null)
            {
                if(!ExprParser.IsWritable(destData.token))
                    throw new TGDParseException(context, string.Format("Left side not assignable: {0}", exec));
                
                // A UIProp destination is resolved before the analysis, so it exists when the
                // handlers are built below; a bit target is already set.
                if (destData.token == ExprParser.Code.UIProp && dest == null)
                {
                    // resolve destData before anything else since we will need it later
                    dest = context.GetPropDataPoint(exec, ref destData.propRef);
                    if (dest == null)
                    {
                        TGDParseException.ThrowReferencedItemNotFound(exec.Substring(destData.span1.start, destData.span1.length), context);
                    }
                }

                AnalisysResult analysisResult = new AnalisysResult();
                // The right side goes to the MC when analysis fails, when there are two or more MC
                // sources and no local-only function, or when the destination is an MC source and
                // the right side has neither local-only functions nor UI properties. With a
                // resolved destination, the MC evaluates only the right side and VSEventHandler
                // stores the result.
                if (!AnalyzeExpression(exec, opStart, end - opStart, ref analysisResult) ||
                    analysisResult.localOnlyFunctions == 0 && analysisResult.mcSource >= 2 ||
                    ExprParser.IsMCSource(destData.token) && analysisResult.localOnlyFunctions == 0 && analysisResult.uiProps == 0)
                {
                    // the right side has to be executed on the MC
                    if (dest != null)
                        return new VSEventHandler(dest, new MCExecData(exec, opStart, end - opStart, true, context, extraTimeout));

                    return new ExecEventHandler(exec, start, context, extraTimeout);
                }

                // Operations are left out. For example, a UI property plus a constant gives
                // allTokens 3 and operations 1, so 2 tokens remain, matching uiProps 1 plus
                // constants 1.
                int analizableTokens = analysisResult.allTokens - analysisResult.operations;

                // Local evaluation is tried only when every remaining token falls into one of the
                // counted categories.
                if(analizableTokens == analysisResult.constants || analizableTokens == analysisResult.uiProps+analysisResult.constants+analysisResult.formatStrings+analysisResult.localOnlyFunctions+analysisResult.mcSource)
                {
                    if (dest == null)
                    {
                        if (destData.token == ExprParser.Code.ProgVar)
                        {
                            // $var[mcsrc_io4]=expr5;  - index is $var[5], operation code is 4
                            int mcIndex = -1;
                            if(destData.span3.length > 0 && !Serializers.TryParseInt32(exec, destData.span3.start, destData.span3.length, out mcIndex))
                                throw new TGDParseException(context, "Numeric index expected instead of {2} at pos {1} : {0}", exec, destData.span3.start, destData.span3.Substring(exec));
                            if(destData.span4.length > 0)
                            {
                                int operCode;
                                if(!Serializers.TryParseInt32(exec, destData.span4.start, destData.span4.length, out operCode) || operCode != 4 && operCode != 6)
                                    throw new TGDParseException(context, "Operation code 4 or 6 expected instead of {2} at pos {1} : {0}", exec, destData.span4.start, destData.span4.Substring(exec));
                            }
                            dest = new MCSource(Jalvador.TECP.ParamBlockType.PB_PROG, exec.Substring(destData.span2.start, destData.span2.length), exec.Substring(destData.span1.start, destData.span1.length), mcIndex);
                        }
                        else
                        {
                            // converting the destination to the real controlReference, once all of the paramaters are there
                            dest = Operation.CreateWritableDataPoint(exec, start, len, context, out propLen, false, extraTimeout);
                        }
                    }
                    // If no writable destination could be made, the generic handler is used.
                    if (dest == null)
                        return new ExecEventHandler(exec, start, context, extraTimeout);

                    // A single constant is stored directly after its escapes are removed. For
                    // example, x = 5 leaves 1 token and counts 1 constant.
                    if(analizableTokens == 1 && analysisResult.constants == 1)
                    {
                        int s, e, constInfo;
                        if(ExprParser.DetectConst(exec, opStart, end-opStart, out s, out e, out constInfo) != TypeCode.Empty)
                            return new VSEventHandler(dest, ConstData.RemoveEscaped(exec, s, e));
                    }
                
                    // A single UI property with no '.' and containing a ':' is taken as a plain
                    // control reference; its first and last characters are dropped (start+1,
                    // length-2).
                    if(analizableTokens == 1 && analysisResult.uiProps == 1 && exec.LastIndexOf('.', analysisResult.firstToken.start+analysisResult.firstToken.length-1, analysisResult.firstToken.length) < 0 && exec.IndexOf(':', analysisResult.firstToken.start, analysisResult.firstToken.length) >= 0)
                    {
                        ControlReference src = ControlReference.FromString(exec, analysisResult.firstToken.start+1, analysisResult.firstToken.length-2, context, extraTimeout);
                        return new VSEventHandler(dest, src);
                    }

                    // General case: parse the right side into a data point that is evaluated
                    // locally.
                    IDataPoint dp2 = Operation.ParseExpression(exec, opStart, end - opStart, context, false, extraTimeout);
                    if(dp2 != null)
                        return new VSEventHandler(dest, dp2);
                    
                    if(!ExprParser.IsMCSource(destData.token))
                        return new VSEventHandler(dest, dp2);
                }
                
                // For UI-property destinations whose counts did not qualify above, the right side
                // is still parsed locally before the generic fallback.
                if(destData.token == ExprParser.Code.UIProp && dest != null)
                {
                    IDataPoint uiProp = Operation.ParseExpression(exec, opStart, end - opStart, context, false, extraTimeout);
                    if(uiProp != null)
                        return new VSEventHandler(dest, uiProp);
                }
            }

            return new ExecEventHandler(exec, start, context, extraTimeout);
        }
        
        /// <summary>
        /// Reads each property element, then applies it. Left, Top, Width and Height are collected
        /// into one bounds rectangle set at the end. Panel Behavior, and every property of the
        /// popup keyboard, are stored on the page through AddStoredPropValue. Strings are converted
        /// by property type, and other values are assigned directly.
        /// </summary>
        private static void ReadProperties(IJalvadorXmlReader reader, ComponentMetadata target)
        {
            object targetComponent = target.Component;
            // Every property of the manager's popup keyboard takes the stored-value path.
            bool delayedPropSet = targetComponent == target.Page.Manager.PopupKeyboard;
            
            Control targetControl = targetComponent as Control;
            Rectangle bounds = Rectangle.Empty;
            bool boundsFetched = false;
            bool boundsChanged = false;

            PropertyCache.Dictionary<PropertyInfo> typeProperties = ComponentMetadata.GetProperties(targetComponent.GetType());

            reader.ReadXmlNode(
                null,
                delegate(IJalvadorXmlReader r1)
                {
                    // Reset for each property element, so a name, type or value never carries over
                    // to the next property.
                    bool isUIProp = delayedPropSet;
                    string propNameStr = string.Empty;
                    string propTypeStr = string.Empty;
                    object propValue = null;

                    switch(r1.Name)
                    {
                        case "property":

                            reader.ReadXmlNode(
                                null,
                                delegate(IJalvadorXmlReader r2)
                                {
                                    // Empty child elements other than value are skipped as
                                    // Unknown; an empty value element reads as null.
                                    if(r2.IsEmptyElement && r2.Name != "value")
                                        return XmlNodeReadResult.Unknown;
                                    
                                    switch(r2.Name)
                                    {
                                        case "name":
                                            propNameStr = reader.ReadString();
                                            if(TelteRix.IsLogging(JalvadorLogFlags.verbose))
                                                TelteRix.WriteLine("Name = {0}", propNameStr);

                                            break;
                                        case "type":
                                            propTypeStr = reader.ReadString();
                                            break;
                                        case "value":
                                            // The type element must come before value, or an empty
                                            // type name is passed to ReadValue. Every value read
                                            // is registered with AddResolvable.
                                            propValue = ReadValue(reader, propTypeStr, propNameStr, target);
                                            target.AddResolvable(propValue);
                                            break;
                                        case "binding":
                                            // The binding uses the name read so far, so name must
                                            // come before binding.
                                            ReadBinding(reader, target, propNameStr);
                                            break;
                                        default:
                                            TelteRix.WriteLine("ReadProperties <{0}> is unknown", r2.Name);
                                            return XmlNodeReadResult.Unknown;
                                    }

                                    return XmlNodeReadResult.Parsed;
                                },
                                null
                            );

                            try
                            {
                                bool doPropAssignment = true;
                                #region for HMI env. set sizes via Left-Top-Width-Height
                                // if the HMI has higher resolution, it looks better if we set the dimensions via bounds
                                if(targetControl != null && propValue != null && (propNameStr == "Left" || propNameStr == "Top" || propNameStr == "Width" || propNameStr == "Height"))
                                {
                                    doPropAssignment = false;
                                    // The bounds are fetched once from the control, at the first
                                    // geometry property. For example, a lone Width=200 keeps the
                                    // current X, Y and Height.
                                    if(!boundsFetched)
                                    {
                                        boundsFetched = true;
                                        bounds = targetControl.Bounds;
                                    }
                                    
                                    int propValueInt = 0;

                                    string propValueStr = propValue.ToString();
                                    // Geometry values that are not integers are logged and
                                    // ignored.
                                    if(!Serializers.TryParseInt32(propValueStr, 0, propValueStr.Length, out propValueInt))
                                        TelteRix.WriteLine("Unable to parse value {0} as type int", propValueStr);
                                    else
                                    {
                                        // boundsChanged is set only when a value differs, so
                                        // values that match the control's bounds cause no Bounds
                                        // assignment at the end.
                                        if(propNameStr == "Left" && bounds.X != propValueInt)
                                        {
                                            boundsChanged = true;
                                            bounds.X = propValueInt;
                                        }
                                        if(propNameStr == "Top" && bounds.Y != propValueInt)
                                        {
                                            boundsChanged = true;
                                            bounds.Y = propValueInt;
                                        }
                                        if(propNameStr == "Width" && bounds.Width != propValueInt)
                                        {
                                            boundsChanged = true;
                                            bounds.Width = propValueInt;
                                        }
                                        if(propNameStr == "Height" && bounds.Height != propValueInt)
                                        {
                                            boundsChanged = true;
                                            bounds.Height = propValueInt;
                                        }
                                    }
                                }
                                #endregion
                                #region for HMI env. set TVBPanel.Behavior property is set last - otherwise Bounds might be overridden by the value from XML
                                else if(targetControl != null && propValue != null && propNameStr == "Behavior" && typeof(TVBPanel).IsAssignableFrom(target.Component.GetType()))
                                {
                                    // panel.Behavior setter is overridden and if set to Inplace will resize the panel
                                    // so we always set it last
                                    isUIProp = true;
                                }
                                #endregion

                                if(doPropAssignment)
                                {
                                    // A missing property is reported. On the stored path, a string
                                    // is converted to the property's type with the invariant
                                    // culture, unless the property is itself a string.
                                    PropertyInfo propInfo = typeProperties.Get(propNameStr);
                                    string propValueStr = propValue as string;
                                    if(propInfo == null)
                                        ProblemReport.AddMsgAndLog(target, string.Format("Missing property: {0}.{1}", targetComponent.GetType().Name, propNameStr));
                                    else if(isUIProp)
                                    {
                                        if(propValueStr != null && propInfo.PropertyType != typeof(string))
                                            propValue = ObjectFactory.CreateObjectFromString(propValueStr, propInfo.PropertyType, CultureInfo.InvariantCulture, true);
                                        
                                        target.Page.AddStoredPropValue(target, propInfo, propValue);
                                    }
                                    else if(propValueStr != null)
                                    {
                                        // Strings go through SetPropertyFromStringVals, which
                                        // ignores empty strings and defers properties of type
                                        // Control.
                                        SetPropertyFromStringVals(target, propInfo, propValueStr);
                                    }
                                    else
                                    {
                                        // assign value
                                        if(propInfo.CanWrite)
                                            propInfo.SetValue(targetComponent, propValue, null);
                                    }
                                }
                            }
                            catch(Exception exc)
                            {
                                // Errors are logged and reported for each property, so one bad
                                // property does not stop the others.
                                TelteRix.WriteLine(exc);
                                ProblemReport.AddMsgAndLog(target, string.Format("Error setting property : {0}.{1} to '{2}' of type {3}", 
                                    targetComponent == null? "null": targetComponent is Control? (targetComponent as Control).Name: targetComponent.GetType().Name,
                                    propNameStr, propValue, propTypeStr));
                            }
                            break;
                        
                        default:
                            TelteRix.WriteLine("ReadProperties (1) <{0}> is unknown", r1.Name);
                            return XmlNodeReadResult.Unknown;
                    }
                    return XmlNodeReadResult.Parsed;
                },
                null
            );

            // Applied once, after all properties, as a single Bounds assignment.
            if (boundsChanged)
            {
                targetControl.Bounds = bounds;
            }
        }

        /// <summary>
        /// Each variable element gives a name, a type, and an optional value, binding and change
        /// event. After the element is read, the variable is added unless its name already exists.
        /// An unknown type becomes string, and a string value is converted to the declared type.
        /// </summary>
        public static void ReadVariables(IJalvadorXmlReader reader, ComponentMetadata target)
        {
            reader.ReadXmlNode(
                null,
                delegate(IJalvadorXmlReader r1)
                {
                    string varNameStr = null;
                    string varTypeStr = null;
                    object varValue = null;
                    EventData valueChangedEvent = null;

                    switch(r1.Name)
                    {
                        case "variable":
                            r1.ReadXmlNode(
                                null,
                                delegate(IJalvadorXmlReader r2)
                                {
                                    if(r2.IsEmptyElement && r2.Name != "value")
                                        return XmlNodeReadResult.Unknown;

                                    switch(r2.Name)
                                    {
                                        case "name":
                                            varNameStr = reader.ReadString();
                                            break;
                                        case "type":
                                            varTypeStr = reader.ReadString();
                                            break;
                                        case "value":
                                            varValue = ReadValue(r2, varTypeStr, varNameStr, target);
                                            target.AddResolvable(varValue);
                                            break;
                                        case "binding":
                                            ReadBinding(r2, target, varNameStr);
                                            break;
                                        case "event":
                                            valueChangedEvent = ReadEvent(r2);
                                            break;
                                        default:
                                            TelteRix.WriteLine("ReadVariables <{0}> is unknown", r2.Name);
                                            return XmlNodeReadResult.Unknown;
                                    }

                                    return XmlNodeReadResult.Parsed;
                                },
                                null
                            );

                            // Variable elements without a name are dropped without a report.
                            if(varNameStr != null)
                            {
                                try
                                {
                                    // The first definition wins; a duplicate name is reported and
                                    // ignored.
                                    if(target.GetLocalVariable(varNameStr) != null)
                                    {
                                        ProblemReport.AddMsgAndLog(target, string.Format("Custom property '{0}' defined twice, second ignored.", varNameStr));
                                    }
                                    else
                                    {
                                        // For example, "System.Int32" resolves through
                                        // Type.GetType, and a name found in none of the three
                                        // places gives null.
                                        Type varType = GetTypeFromName(varTypeStr);
                                        if(varType == null)
                                        {
                                            ProblemReport.AddMsgAndLog(target, string.Format("Unsupported custom variable type: {0}, String assumed", varTypeStr));
                                            varType = typeof(string);
                                        }

                                        string valueStr = varValue as string;
                                        // A string value such as "5" is converted to the declared
                                        // type by ObjectFactory.CreateObjectFromString with the
                                        // invariant culture.
                                        if(valueStr != null && varType != typeof(string))
                                            varValue = ObjectFactory.CreateObjectFromString(valueStr, varType, CultureInfo.InvariantCulture, true);

                                        target.AddLocalVariable(varNameStr, varType, varValue, valueChangedEvent);
                                    }
                                }
                                catch(Exception)
                                {
                                    // Errors from the lookup, the conversion or AddLocalVariable
                                    // are reported with the variable's name and type text.
                                    ProblemReport.AddMsgAndLog(target, string.Format("Error in custom property definition: '{0}' of type {1}", varNameStr, varTypeStr));
                                }
                            }

                            break;
                        default:
                            TelteRix.WriteLine("ReadVariables (1) <{0}> is unknown", r1.Name);
                            return XmlNodeReadResult.Unknown;                            
                    }
                    return XmlNodeReadResult.Parsed;
                },
                null
            );
        }

        /// <summary>
        /// Reads a value's content. An empty element gives null after the reader moves past it, and
        /// a key-hook list type is read by KeyHookData. An array or component element is read
        /// recursively, and text is returned as a string. Anything else is logged, skipped and
        /// gives null.
        /// </summary>
        public static object ReadValue(IJalvadorXmlReader reader, string typeName, string propName, ComponentMetadata ownerContext)
        {
            if(reader.IsEmptyElement)
            {
                reader.Read();
                return null;
            }

            // When the reader is on the value element itself, it first steps into the content.
            if(reader.NodeType == XmlNodeType.Element && string.Compare(reader.Name, "value", StringComparison.OrdinalIgnoreCase) == 0)
            {
                if(!reader.Read())
                    return null;
            }

            if(KeyHookData.IsKeyHookListTypeName(typeName))
                return KeyHookData.ReadKeyHookList(reader);

            switch(reader.NodeType)
            {
                case XmlNodeType.Element:
                {
                    switch(reader.Name)
                    {
                        case "array":
                            return ReadValueArray(reader, typeName, propName, ownerContext);
                        case "component":
                            return ReadValueComponent(reader, propName, ownerContext);
                    }
                    TelteRix.WriteLine("Unexpected element {0} while reading value", reader.Name);
                    break;
                }
                case XmlNodeType.Text:
                case XmlNodeType.SignificantWhitespace:
                    // Text is returned as it is; callers convert it to the target type.
                    return reader.ReadString();

                default:
                    TelteRix.WriteLine("Unexpected node type {0} while reading value", reader.NodeType);
                    break;
            }

            reader.Skip();
            return null;
        }

        /// <summary>
        /// Creates a component from its type element through GetTypeFromName, applies the page
        /// defaults and creates metadata under ownerContext. Properties, events and styles are
        /// applied only when the type was created, and the name is read and discarded.
        /// </summary>
        private static object ReadValueComponent(IJalvadorXmlReader reader, string propName, ComponentMetadata ownerContext)
        {
            ComponentMetadata componentData = null;
            object component = null;
            Type componentType = null;

            reader.ReadXmlNode(
                null,
                delegate(IJalvadorXmlReader r)
                {
                    switch(r.Name)
                    {
                        case "type":
                            string typeStr = reader.ReadString();
                            componentType = GetTypeFromName(typeStr);
                            if(componentType == null)
                            {
                                TelteRix.WriteLine("Unsupported component type: {0} returning null", typeStr);
                                break;
                            }

                            // Activator.CreateInstance needs a public parameterless constructor;
                            // an exception from it is not caught here.
                            component = Activator.CreateInstance(componentType);
                            SetDefaultValues(component, componentType, ownerContext);
                            if(component != null)
                                componentData = ComponentMetadata.CreateComponentMetadata(component, ownerContext);
                            break;
                        case "name":
                            if(!reader.IsEmptyElement)
                            {
                                // the name is not used at all
                                reader.ReadString();
                                break;
                            }

                            return XmlNodeReadResult.Unknown;
                        case "properties":
                            if(componentData != null && !reader.IsEmptyElement)
                                ReadProperties(reader, componentData);
                            else
                                return XmlNodeReadResult.Unknown;
                            break;
                        case "events":
                            if(componentData != null && !reader.IsEmptyElement)
                                ReadEvents(reader, componentData);
                            else
                                return XmlNodeReadResult.Unknown;
                            break;
                        case "variables":
                            ReadVariables(reader, componentData);
                            break;
                        case "styles":		// under value element
                            if(component != null)
                                ReadStyles(reader, componentData);
                            else
                                return XmlNodeReadResult.Unknown;

                            break;

                        default:
                            TelteRix.WriteLine("ReadComponent <{0}> is unknown", r.Name);
                            return XmlNodeReadResult.Unknown;
                    }
                    return XmlNodeReadResult.Parsed;
                },
                null
            );

            return component;
        }

        /// <summary>
        /// Only type names ending in ']' are arrays, and the element type is the text before the
        /// last '['. The comma-separated dims attribute gives each dimension's length. Each element
        /// carries a flat index that is split into one index per dimension.
        /// </summary>
        private static object ReadValueArray(IJalvadorXmlReader reader, string typeName, string propName, ComponentMetadata ownerContext)
        {
            int endPos = typeName.Length;

            // Looking for []
            if(string.CompareOrdinal(typeName, endPos-1, "]", 0, 1) == 0)
            {
                int startPos = endPos;
                do
                {
                    --startPos;
                } while(startPos >=0 && typeName[startPos] != '[');

                // startPos of -1 means no '['; 0 means nothing before it, as in "[]". Both return
                // null.
                if(startPos <= 0)
                    return null;

                string elementTypeName = typeName.Substring(0, startPos);
                Type elementType = GetTypeFromName(elementTypeName);
                if(elementType == null)
                    return null;

                if(!reader.MoveToAttribute("dims"))
                    return null;

                string dims = reader.Value;

                // For example, dims "2,3" gives rank 2 and ranges {2, 3}.
                string[] splits = dims.Split(new char[]{','});
                int rank = splits.Length;

                int[] ranges = new int[rank];
                int[] indices = new int[rank];
                for(int i = 0; i < rank; i++)
                {
                    indices[i] = 0;
                    ranges[i] = int.Parse(splits[i]);
                }

                Array array = Array.CreateInstance(elementType, ranges);
                
                // The name buffer starts as propName followed by '[', and names nested values as
                // propName[i,j].
                StringBuilder sbElementName = new StringBuilder(propName, propName.Length+2+rank*8);
                sbElementName.Append('[');

                reader.ReadXmlNode(
                    null,
                    delegate(IJalvadorXmlReader r)
                    {
                        if(r.Name == "element")
                        {
                            if(reader.MoveToAttribute("index"))
                            {
                                string indexStr = reader.Value;
                                if(!string.IsNullOrEmpty(indexStr))
                                {
                                    int propInd = int.Parse(indexStr);
                                    int curInd = 0;
                                    int curVal = propInd;
                                    // Splits the flat index with the last dimension varying
                                    // fastest. With ranges {2, 3} and index 4: 4/3 is 1 with
                                    // remainder 1, so indices[1] is 1; then 1/2 is 0 with
                                    // remainder 1, so indices[0] is 1, giving (1,1).
                                    for(; curInd < rank; curInd++)
                                    {
                                        int remainder = curVal/ranges[rank-curInd-1];
                                        indices[rank-curInd-1] = curVal-remainder*ranges[rank-curInd-1];
                                        curVal = remainder;
                                    }

                                    // Trims back to propName + '[', appends each index followed by
                                    // ',', then replaces the last ',' with ']'; for example
                                    // "Items[1,1]".
                                    sbElementName.Length = propName.Length+1;
                                    for(int i = 0; i < rank; i++)
                                    {
                                        sbElementName.Append(indices[i]);
                                        sbElementName.Append(',');
                                    }
                                    sbElementName[sbElementName.Length-1] = ']';
                                    if(!(reader.NodeType == XmlNodeType.Element))
                                        reader.MoveToContent();
                                    if(!r.Read())
                                        return XmlNodeReadResult.Unknown;
                                    object value = ReadValue(r, elementTypeName, sbElementName.ToString(), ownerContext);
                                    string propValueStr = value as string;
                                    // String element values are converted to the element type with
                                    // the invariant culture.
                                    if(propValueStr != null && elementType != typeof(string))
                                        value = ObjectFactory.CreateObjectFromString(propValueStr, elementType, CultureInfo.InvariantCulture, true);

                                    // Elements with no index attribute, or an empty one, are
                                    // skipped. A flat index at or past the total size pushes the
                                    // first index out of range, and SetValue throws.
                                    array.SetValue(value, indices);
                                }
                            }

                            return XmlNodeReadResult.Parsed;
                        }

                        return XmlNodeReadResult.Unknown;
                    },
                    null
                );

                return array;
            }

            return null;
        }

        /// <summary>
        /// Each style element is built by Style.FromXml and added to the container's page, with the
        /// container's component as its owner.
        /// </summary>
        private static void ReadStyles(IJalvadorXmlReader reader, ComponentMetadata container)
        {
            reader.ReadXmlNode(
                null,
                delegate(IJalvadorXmlReader r)
                {
                    switch(r.Name)
                    {
                        case "style":
                            Page page = container.Page;
                            Style style = Style.FromXml(reader, container);
                            page.AddStyle(style, container.Component);
                            break;
                        default:
                            TelteRix.WriteLine("ReadStyles <{0}> is unknown at line {1}", r.Name, r.GetLineNumber());
                            return XmlNodeReadResult.Unknown;
                    }

                    return XmlNodeReadResult.Parsed;
                },
                null
            );	
        }

        /// <summary>
        /// Creates a control only for types found in the executing assembly; otherwise it returns
        /// null and controlType is null. Controls implementing ICultureInfo get the shared culture,
        /// and a TVBVKPad of that exact type has its CommandStream event hooked to the write
        /// channel.
        /// </summary>
        private Control CreateCustomComponent(string typeStr, out Type controlType)
        {
            controlType = System.Reflection.Assembly.GetExecutingAssembly().GetType(typeStr);
            if(controlType == null)
                return null;
            Control retVal = (Control)Activator.CreateInstance(controlType);
            ICultureInfo lmlControl = retVal as ICultureInfo;
            if(lmlControl != null)
                lmlControl.SetCultureInfo(SharedEnvironment.Instance.Culture);

            if(controlType == typeof(TVBVKPad))
            {
                TVBVKPad virtualKeyPad = (TVBVKPad)retVal;
                virtualKeyPad.CommandStream +=  m_WriteChannel;
            }
            return retVal;
        }

        private static void SetPropertyFromStringVals(ComponentMetadata target, PropertyInfo z_PropInfo, string z_PropValueStr)
        {
            // An empty string leaves the property untouched.
            if(z_PropValueStr.Length == 0)
                return;
            // Properties declared exactly as Control are deferred to a TGDPostParsePropSetter,
            // which is registered as resolvable.
            if(z_PropInfo.PropertyType == typeof(System.Windows.Forms.Control))
            {
                target.AddResolvable(new TGDPostParsePropSetter(z_PropInfo, z_PropValueStr, target.Component));
                return;
            }

            // Other types are converted with the invariant culture; a null result, or a property
            // that cannot be written, leaves the property unchanged.
            object value = ObjectFactory.CreateObjectFromString(z_PropValueStr, z_PropInfo.PropertyType, System.Globalization.CultureInfo.InvariantCulture, false);
            if(value != null && z_PropInfo.CanWrite)
                z_PropInfo.SetValue(target.Component, value, null);
        }

        /// <summary>
        /// Objects that do not implement ITGDResolvable are ignored.
        /// </summary>
        public static void Resolve(object toResolve, ITGDResolveContext context, ComponentMetadata target)
        {
            ITGDResolvable resolvable = toResolve as ITGDResolvable;

            if(resolvable != null)
            {
                resolvable.Resolve(context, target);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        /// <summary>
        /// Holds no state; its single instance, TGD.UndefinedValue, serves only as a marker unique
        /// by reference.
        /// </summary>
        private class UndefinedValueObject
        {
            public UndefinedValueObject()
            {
            }
        }

        public delegate void AddStyleDelegate(Style style, object owner);
        
        public enum ErrorCode
        {
            NO_ERROR = 0,
            READ_EXCEPTION = 1,
            WRITE_EXCEPTION = 2,
            PARSE_ERROR = 3,
            PROPERTY_SET_ERROR = 4,
            XML_READ_ERROR = 5,
        }

        /*---------------------------------------------------------------------------
         * Page!!!
         */
        public class FormData
        {
            public int m_Top;
            public int m_Left;
            public int m_Width;    // width
            public int m_Height;    // height
            public Color m_BackColor;   

            /// <summary>
            /// Defaults to 500 in the constructor and is not reset by Clear.
            /// </summary>
            public int m_BindingsRefreshPeriod;

            public FormData()
            {
                m_BindingsRefreshPeriod = 500;
            }

            public void SetWindowSize(int z_Top, int z_Left, int z_Width, int z_Height)
            {
                m_Top = z_Top;
                m_Left = z_Left;
                m_Width = z_Width;
                m_Height = z_Height;
            }

            public void SetBackColor(Color z_BackColor)
            {
                m_BackColor = z_BackColor;
            }

            /// <summary>
            /// Resets geometry to 0 and the back colour to black; the bindings refresh period is
            /// untouched.
            /// </summary>
            public void Clear()
            {
                m_Top = m_Left = m_Width = m_Height = 0;
                m_BackColor = Color.Black;
            }
            

            /// <summary>
            /// Reads a form section. Top, left, width, height and bindingrefreshperiod are trimmed
            /// and read with int.Parse, so bad numbers throw. The page size is set from width and
            /// height at the end; if either is absent it is 0 after Clear.
            /// </summary>
            public void ReadXml(IJalvadorXmlReader reader, Page page, TGD tgd)
            {
                this.Clear();
                reader.ReadXmlNode(
                    null,
                    delegate(IJalvadorXmlReader r)
                    {
                        switch (r.Name)
                        {
                            case "platform":
                                reader.ReadString();
                                break;
                            case "top":
                                this.m_Top = int.Parse(reader.ReadString().Trim());
                                break;
                            case "left":
                                this.m_Left = int.Parse(reader.ReadString().Trim());
                                break;
                            case "width":
                                this.m_Width = int.Parse(reader.ReadString().Trim());
                                break;
                            case "height":
                                this.m_Height = int.Parse(reader.ReadString().Trim());
                                break;
                            case "backcolor":
                                Color color;
                                string value = reader.ReadString().Trim();
                                // The page gets the parsed colour with its alpha dropped, so it is
                                // opaque, while m_BackColor keeps the parsed alpha. A colour that
                                // does not parse changes neither.
                                if (Serializers.TryParseColor(value, out color))
                                {
                                    this.m_BackColor = color;
                                    page.BackColor = Color.FromArgb(
                                        this.m_BackColor.R,
                                        this.m_BackColor.G,
                                        this.m_BackColor.B);
                                }
                                break;
                            case "bindingrefreshperiod":
                                this.m_BindingsRefreshPeriod = int.Parse(reader.ReadString().Trim());
                                break;
                            case "component":
                                // A component directly under form is read with the page's own
                                // metadata as its container.
                                tgd.ReadComponent(reader, ControlMetadata.GetMetadata(page));
                                break;
                            default:
                                TelteRix.WriteLine("FormData: <{0}> is unknown", r.Name);
                                return XmlNodeReadResult.Unknown;
                        }

                        return XmlNodeReadResult.Parsed;
                    }, null);
                page.Size = new Size(m_Width, m_Height);
            }
        }
    }
}
