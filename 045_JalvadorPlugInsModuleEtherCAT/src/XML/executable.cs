/*
 * Defines the XML-serialized script tree and how it runs. Sections write nested report elements;
 * set, if, if_has_value, for, copy and execute handle variables and flow; func_ETHERCAT and
 * func_SysVar send requests through the command queue and record the replies. ExecuteEntries walks
 * each entry list depth-first, giving it a child execution_context and a progress sub-range
 * weighted by EstimateSteps. Variables live in that chain of contexts, so a value set by one entry
 * is seen by its later siblings and their children but not by the enclosing level. Cancellation is
 * checked between entries and loop iterations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT.XML
{
    /// <summary>
    /// Base of every script node: Execute performs the node against a context, and EstimateSteps
    /// gives its weight for progress reporting, one by default.
    /// </summary>
    public abstract class executable : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Optional identifier; sections copy it onto their element, and execute passes it down so
        /// function bodies tag their entry elements with it.
        /// </summary>
        [XmlAttribute]
        public string id { get; set; }

        internal abstract void Execute(execution_context context);

        internal virtual int EstimateSteps() { return 1; }

        /// <summary>
        /// Runs a list of entries in order inside one shared child context, so variables set by an
        /// entry stay visible to the entries after it and disappear when the list ends. The
        /// sub-range is built from the array of estimates, e.g. [1, 3, 1] for a set, a section
        /// holding three sets, and another set, and Next advances it after each entry. A null or
        /// empty list does nothing.
        /// </summary>
        internal static void ExecuteEntries(executable[] entries, execution_context context)
        {
            if (entries != null && entries.Length != 0)
            {
                ProgressRange range = context.range.GetSubRange(entries.Select(entry => entry.EstimateSteps()).ToArray());
                execution_context subcontext = new execution_context(context, range);

                foreach (executable e in entries)
                {              
                    // Checked before each entry, so cancellation lets the running entry finish but
                    // skips the rest.
                    if (context.context.Cancel) return;
                    
                    e.Execute(subcontext);
                    range.Next();
                }
            }
        }

        /// <summary>
        /// Sums the children's estimates; a null or empty list yields 0, so an empty section adds
        /// no progress weight.
        /// </summary>
        internal static int EstimateEntriesSteps(executable[] entries)
        {
            if (entries != null && entries.Length != 0)
                return entries.Sum( e => e.EstimateSteps());

            return 0;
        }
    }

    public class section_base : executable
    {
        private string _header;

        [XmlAttribute]
        public string header
        {
            // An explicit header wins; only when it is empty and headerId is set is the text
            // looked up in the localized resources, and that lookup repeats on each read.
            get { return String.IsNullOrEmpty(this._header) && !String.IsNullOrEmpty(this.headerId) ? Properties.Localizable.ResourceManager.GetString(this.headerId) : this._header; }
            set { this._header = value; }
        }
        
        [XmlAttribute]
        public string headerId { get; set; }
        
        [XmlAttribute]
        public string name { get; set; }

        /// <summary>
        /// Child entries sit directly under the section element, and each element name selects the
        /// concrete type on deserialization.
        /// </summary>
        [XmlElement("sub_section", typeof(sub_section))]
        [XmlElement("execute", typeof(execute))]
        [XmlElement("set", typeof(set))]
        [XmlElement("for", typeof(@for))]
        [XmlElement("copy", typeof(copy))]
        [XmlElement("if", typeof(@if))]
        [XmlElement("if_has_value", typeof(if_has_value))]
        public executable[] entries { get; set; }

        /// <summary>
        /// Writes one element named by name, or by the class name (section or sub_section) when
        /// name is empty, adds id and the header with its %variables% resolved, then runs the
        /// children inside it.
        /// </summary>
        internal override void Execute(execution_context context)
        {
            context.writer.WriteStartElement(String.IsNullOrEmpty(this.name) ? this.GetType().Name : this.name);
        
            if (!String.IsNullOrWhiteSpace(id))
                context.writer.WriteAttributeString("id", id);

            if (!String.IsNullOrWhiteSpace(this.header))
            {
                string headerValue = context.ResolveVariables(this.header);
                context.writer.WriteAttributeString("header", headerValue);
            }

            // The finally closes the element even when a child throws, so the writer's nesting
            // stays balanced for whoever catches the exception, such as an enclosing for.
            try
            {
                ExecuteEntries(this.entries, context);
            }
            finally
            {
                context.writer.WriteEndElement();
            }
        }
    
        /// <summary>
        /// A section costs nothing itself; its weight is the sum of its children's.
        /// </summary>
        internal override int EstimateSteps()
        {
            return EstimateEntriesSteps(this.entries);
        }
    }

    public class section : section_base, Jalvador.SharedLibrary.ISelectable
    {
        [XmlAttribute]
        public string type { get; set; }

        /// <summary>
        /// Not serialized; the change notification fires only when the value actually changes.
        /// </summary>
        [XmlIgnore]
        public bool IsSelected 
        { 
            get { return this._isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Sections start out selected.
        /// </summary>
        private bool _isSelected = true;
    }

    public class sub_section : section_base
    {
    }

    public class set : executable
    {
        [XmlAttribute]
        public string variable { get; set; }

        [XmlAttribute]
        public string value { get; set; }

        /// <summary>
        /// Evaluates value with CalcValue, giving an int, a string or null, and stores it in the
        /// current context, which is the child context of the enclosing list. A name already set
        /// further up is shadowed, not overwritten.
        /// </summary>
        internal override void Execute(execution_context context)
        {
            object v = context.CalcValue(this.value);
            context.SetVariableValue(this.variable, v);
        }

        internal override int EstimateSteps()
        {
            return 1;
        }
    }

    public abstract class if_base : executable
    {
        [XmlElement("sub_section", typeof(sub_section))]
        [XmlElement("execute", typeof(execute))]
        [XmlElement("set", typeof(set))]
        [XmlElement("for", typeof(@for))]
        [XmlElement("copy", typeof(copy))]
        [XmlElement("if", typeof(@if))]
        [XmlElement("if_has_value", typeof(if_has_value))]
        public executable[] entries { get; set; }

        /// <summary>
        /// The else block is wrapped in an else element whose children use the same names as
        /// entries.
        /// </summary>
        [XmlArrayItem("sub_section", typeof(sub_section))]
        [XmlArrayItem("execute", typeof(execute))]
        [XmlArrayItem("set", typeof(set))]
        [XmlArrayItem("for", typeof(@for))]
        [XmlArrayItem("copy", typeof(copy))]
        [XmlArrayItem("if", typeof(@if))]
        [XmlArrayItem("if_has_value", typeof(if_has_value))]
        public executable[] @else { get; set; }

        /// <summary>
        /// Runs exactly one of the two blocks; a missing block is skipped by ExecuteEntries.
        /// </summary>
        internal override void Execute(execution_context context)
        {
            if (this.EvaluateCondition(context))
                ExecuteEntries(entries, context);
            else
                ExecuteEntries(@else, context);
        }
        
        internal abstract bool EvaluateCondition(execution_context context);
        
        internal override int EstimateSteps()
        {
            // Only one of the blocks, so estimate the larger of the two
            return Math.Max(EstimateEntriesSteps(this.entries),EstimateEntriesSteps(this.@else));
        }
    }

    public class @if : if_base
    {
        [XmlAttribute]
        public string condition { get; set; }

        internal override bool EvaluateCondition(execution_context context)
        {
            // A condition that cannot be parsed, or whose sides are not integers, counts as false
            // and selects the else block.
            return context.EvaluateCondition(this.condition, out bool result) && result;
        }
    }

    public class if_has_value : if_base
    {
        [XmlAttribute]
        public string variable { get; set; }

        internal override bool EvaluateCondition(execution_context context)
        {
            // True when the variable holds a non-null value in this context or any parent.
            return context.GetVariableValue(this.variable) != null;
        }
    }

    public class @for : executable
    {
        [XmlAttribute]
        public string variable { get; set; }

        [XmlAttribute]
        public string values { get; set; }

        [XmlElement("sub_section", typeof(sub_section))]
        [XmlElement("execute", typeof(execute))]
        [XmlElement("set", typeof(set))]
        [XmlElement("for", typeof(@for))]
        [XmlElement("copy", typeof(copy))]
        [XmlElement("if", typeof(@if))]
        [XmlElement("if_has_value", typeof(if_has_value))]
        public executable[] entries { get; set; }

        /// <summary>
        /// values takes either a list, e.g. "1,'a',%x%", whose items are evaluated and assigned in
        /// turn, or a range "start;end" or "start;end;step". If values is only a %variable%, that
        /// variable's text is used first. Any exception, including one from the body, is caught and
        /// written as an entry element with its message instead of propagating.
        /// </summary>
        internal override void Execute(execution_context context)
        {
            try
            {
                // If no entries, no need to do anything
                if (entries == null || entries.Length == 0) return;

                // If no values, throw
                if (String.IsNullOrWhiteSpace(this.values)) throw new ApplicationException(Properties.Localizable.StrLoopFailedNoValuesOrRangeProvided);

                // Calculate value as variable.
                string valuesExp = this.values;

                // Only a whole-expression variable reference is substituted; a null or empty value
                // ends the loop silently, while any other text is used as written.
                var m = execution_context._reg_var_name_only.Match(this.values);
                if (m.Success)
                {
                    object varVal = context.GetVariableValue(m.Groups[1].Value);
                    valuesExp = varVal == null ? null : varVal.ToString();
                    if (string.IsNullOrEmpty(valuesExp)) return;
                }

                if (valuesExp.Contains(';'))
                {
                    // We have a structured range to work with
                    string[] value_ranges = valuesExp.Split(';');
                    // More than three parts is rejected; a single ';' gives two parts and a step
                    // of 1. A bound that evaluates to a string or null fails the int cast, and
                    // that exception lands in the catch below.
                    if (value_ranges.Length > 3) throw new ApplicationException(Properties.Localizable.StrLoopFailedIncorrectRangeOfValues + this.values);
                    int start = (int)context.CalcValue(value_ranges[0]);
                    int end = (int)context.CalcValue(value_ranges[1]);
                    int step = value_ranges.Length == 3 ? (int)context.CalcValue(value_ranges[2]) : 1;
                    
                    // The pass count follows from the bounds, e.g. 0;10;3 gives 10/3+1 = 4 passes
                    // with 0, 3, 6 and 9. A step whose sign does not suit the bounds, or a zero
                    // step, matches neither branch and runs nothing.
                    if (step > 0 && start <= end)
                    {
                        ProgressRange range = context.range.GetSubRange(((end - start) / step) + 1); // We can know the number of iterations ahead of time.
                        execution_context subcontext = new execution_context(context, range);
                        for (int v = start; v <= end; v += step)
                        {
                            if (context.context.Cancel) return;

                            ExecuteEntriesForValue(subcontext, v);
                            range.Next();
                        }
                    }
                    // Descending case, e.g. 10;2;-3 gives (2-10)/-3+1 = 3 passes with 10, 7 and 4.
                    if (step < 0 && start >= end)
                    {
                        ProgressRange range = context.range.GetSubRange(((end - start) / step) + 1); // We can know the number of iterations ahead of time.
                        execution_context subcontext = new execution_context(context, range);
                        for (int v = start; v >= end; v += step)
                        {
                            if (context.context.Cancel) return;

                            ExecuteEntriesForValue(subcontext, v);
                            range.Next();
                        }
                    }
                }
                else
                {
                    // List of values in expression, each value can be an integer or a string.
                    string[] valuesList = valuesExp.Split(',');
                    // A plain split on ',', so a list item cannot contain a comma here even inside
                    // quotes.
                    ProgressRange range = context.range.GetSubRange(valuesList.Length);
                    execution_context subcontext = new execution_context(context, range); // One progress range for all iterations.

                    foreach (string value in valuesList)
                    {
                        if (context.context.Cancel) return;

                        object v = context.CalcValue(value);
                        ExecuteEntriesForValue(subcontext, v);
                        range.Next();
                    }
                }
            }
            catch (System.Exception e)
            {
                // Written inside the current report element; section elements opened by the
                // failing body were already closed by their finally blocks.
                XmlWriter w = context.writer;
                w.WriteStartElement("entry");
                w.WriteAttributeString("text", e.Message);
                w.WriteEndElement();
            }
        }

        /// <summary>
        /// The loop variable goes into the context shared by all passes, and ExecuteEntries gives
        /// each pass a fresh child context, so variables set in the body do not carry into the next
        /// pass.
        /// </summary>
        private void ExecuteEntriesForValue(execution_context context, object value)
        {
            context.SetVariableValue(variable, value);
            ExecuteEntries(this.entries, context);
        }

        /// <summary>
        /// Weight of a single pass, since the number of passes is known only at run time.
        /// </summary>
        internal override int EstimateSteps()
        {
            return EstimateEntriesSteps(this.entries);
        }
    }

    public class copy : executable
    {
        [XmlAttribute]
        public string from { get; set; }
        
        [XmlAttribute]
        public string section { get; set; }
        
        [XmlAttribute]
        public string sub_section { get; set; }
        
        [XmlAttribute]
        public string name { get; set; }
        
        [XmlAttribute]
        public string entry_name { get; set; }
        
        [XmlAttribute]
        public string entry_header { get; set; }
        
        [XmlAttribute]
        public string entry_value { get; set; }

        /// <summary>
        /// Writes one copy element describing the request from the variable named slt and the
        /// variable named by from, using empty strings for absent values. A null from becomes an
        /// empty name, which GetVariableValue rejects with an ArgumentException.
        /// </summary>
        internal override void Execute(execution_context context)
        {
            object slt = context.GetVariableValue("slt");
            object val_from = context.GetVariableValue(this.from != null ? this.from: String.Empty);
            context.writer.WriteStartElement("copy");
            context.writer.WriteAttributeString("slot", slt != null ? slt.ToString() : String.Empty );
            context.writer.WriteAttributeString("slave_position", val_from != null ? val_from.ToString() : String.Empty);
            context.writer.WriteAttributeString("section", this.section != null ? this.section : String.Empty);
            context.writer.WriteAttributeString("sub_section", this.sub_section != null ? this.sub_section : String.Empty);
            context.writer.WriteAttributeString("name", this.name != null ? this.name : String.Empty);
            context.writer.WriteAttributeString("entry_name", this.entry_name != null ? this.entry_name : String.Empty);
            context.writer.WriteAttributeString("entry_header", this.entry_header != null ? this.entry_header : String.Empty);
            context.writer.WriteAttributeString("entry_value", this.entry_value != null ? this.entry_value : String.Empty);
            context.writer.WriteEndElement();
        }
    }

    public class execute : executable
    {
        [XmlAttribute]
        public string function { get; set; }

        [XmlAttribute]
        public string result_variable { get; set; }

        /// <summary>
        /// Setting parameters clears the cached split, so param_values is rebuilt on its next read.
        /// </summary>
        [XmlAttribute]
        public string parameters 
        { 
            get { return this._parameters; } 
            set { this._parameters = value; this._param_values = null; } 
        }
        private string _parameters;

        private string[] _param_values;
        [XmlIgnore]
        public string[] param_values
        {
            // Splits parameters on commas outside single quotes, e.g. "1,'a,b',%x%" gives 1, 'a,b'
            // and %x%, with the quotes kept for CalcValue. Each quote toggles the state, and the
            // text after the last comma is always added, so an empty string yields one empty item.
            get
            {
                if (_param_values == null && parameters != null)
                {
                    // A ',' character might appear within a string argument, so ',' within a pair of single-quote chars is ignored

                    List<string> values = new List<string>();
                    int start = 0;
                    int sz = parameters.Length;
                    bool in_string_const = false;
                    for (int ii = 0; ii < sz; ii++)
                    {
                        var c = parameters[ii];
                        if (c == '\'')  // Change state
                            in_string_const = !in_string_const;
                        else if (!in_string_const && c == ',')
                        {
                            values.Add( parameters.Substring(start,ii - start));
                            start = ii + 1;
                        }
                    }
                    values.Add(parameters.Substring(start, sz - start));
                    _param_values = values.ToArray();

                }
                return _param_values;
            }
        }

        internal override void Execute(execution_context context)
        {
            // The first function in the config with a matching name is used; if none is found,
            // this throws.
            function funcDef = context.config.functions == null ? null : context.config.functions.FirstOrDefault(f => f.name == this.function);
            if (funcDef == null) throw new ApplicationException(Properties.Localizable.StrFunctionDefinitionNotFound);

            string[] param_names = funcDef.param_names;
            string[] param_values = this.param_values;

            // Both lists must be absent or have the same length; one null and the other not also
            // counts as a mismatch.
            if ((param_names == null) != (param_values == null) ||
                (param_names != null && param_values != null && param_names.Length != param_values.Length))
            {
                throw new ApplicationException(Properties.Localizable.StrFunctionParameterMismatch);
            }
            else
            {
                // The call runs in a child context that shares the caller's progress range, so the
                // function gets no sub-range of its own.
                var subcontext = new execution_context( context, context.range );

                if (param_names != null && param_names.Length > 0)
                {
                    for (int ii = 0; ii < param_names.Length; ii++)
                    {
                        // Arguments are evaluated in the caller's context, so they can refer to
                        // the caller's variables but not to another parameter of this call.
                        object v = context.CalcValue(param_values[ii]);
                        subcontext.SetVariableValue(param_names[ii], v);
                    }
                }

                // The child context already inherited the caller's id; a non-null id on this node
                // replaces it.
                if (this.id != null) subcontext.id = this.id;

                funcDef.Execute(subcontext); // Execute function

                // Copies the value the function body left in the child context's result back to
                // the caller.
                if (!String.IsNullOrWhiteSpace(this.result_variable))
                    context.SetVariableValue(this.result_variable, subcontext.result);
            }   
        }
    }

    public class function : executable
    {
        [XmlAttribute]
        public string name { get; set; }

        /// <summary>
        /// Exactly one body element, whose name selects the kind of function.
        /// </summary>
        [XmlElement("ETHERCAT", typeof(func_ETHERCAT))]
        [XmlElement("SysVar", typeof(func_SysVar))]
        [XmlElement("Command", typeof(func_Command))]
        [XmlElement("EnumBits", typeof(func_EnumBits))]
        public executable body { get; set; }

        [XmlAttribute]
        public string parameters
        {
            get { return this._parameters; }
            set { this._parameters = value; this._param_names = null; }
        }
        private string _parameters;

        private string[] _param_names;
        [XmlIgnore]
        public string[] param_names
        {
            // Names split on ',' as written and cached until parameters changes; a null parameters
            // gives null, meaning no parameters.
            get
            {
                if (_param_names == null && parameters != null)
                    _param_names = parameters.Split(new char[] { ',' });

                return _param_names;
            }
        }

        /// <summary>
        /// Runs the body directly in the context prepared by execute, so the body reads the
        /// parameters as ordinary variables.
        /// </summary>
        internal override void Execute(execution_context context)
        {
            body.Execute(context);
        }
    }

    public class func_ETHERCAT : executable
    {
        [XmlAttribute]
        public string parameters
        {
            get { return this._parameters; }
            set { this._parameters = value; this._param_expressions = null; }
        }

        private string _parameters;
        private string[] _param_expressions;

        /// <summary>
        /// Writes one entry element for a single request: the first parameter is the function code
        /// and the rest are its arguments. Expressions are split on first use and cached until
        /// parameters changes.
        /// </summary>
        internal override void Execute(execution_context context)
        {
            var w = context.writer;
            try
            {
                w.WriteStartElement("entry");
                if (context.id != null) w.WriteAttributeString("id", context.id);
                w.WriteAttributeString("type", "ETHERCAT");

                // Missing or whitespace parameters leave the cache null, which the next check
                // rejects.
                if (_param_expressions == null && !String.IsNullOrWhiteSpace(_parameters))
                    _param_expressions = _parameters.Split(new char[] { ',' });

                if (_param_expressions == null || _param_expressions.Length == 0)
                    throw new ArgumentException(Properties.Localizable.StrETHERCATInvalidParameters);

                // The first value must be an int; it is cast to ETHERCAT.Functions and also
                // written out as its decimal number.
                object v1 = context.CalcValue(_param_expressions[0]);
                if (!(v1 is Int32))
                    throw new ArgumentException(Properties.Localizable.StrETHERCATExpectingFirstParameterToBeIntergerValue);
                ETHERCAT.Functions func = (ETHERCAT.Functions)v1;
                w.WriteAttributeString("func", ((int)v1).ToString());

                // One slot per argument after the function code, so a single parameter gives an
                // empty array.
                object[] param = new object[_param_expressions.Length - 1];

                for (int ii = 0; ii < param.Length; ii++)
                {                   
                    object v = context.CalcValue(_param_expressions[ii + 1]);
                    if (v == null) throw new ArgumentException(Properties.Localizable.StrETHERCATInvalidParameter);

                    // Values that are integer become hex numbers at this point
                    if (v is Int32 && (int)v >= 0) param[ii] = String.Format("${0:X}", (int)v);
                    else param[ii] = v;

                    // The pN attributes keep the evaluated value, so 255 is recorded as 255 even
                    // though the argument passed on is $FF.
                    w.WriteAttributeString("p" + (ii + 1).ToString(), v.ToString());
                }

                string str_command = ETHERCAT.PrepareCommandString(func, param);
                // The command attribute drops the first character of the prepared string; the text
                // built below keeps the whole string.
                w.WriteAttributeString("command", str_command.Substring(1));

                string[] results;
                // Cleared first, so a failed call or an empty reply leaves no stale result for
                // execute to copy.
                context.result = null;
                if (ETHERCAT.ExecuteLowLevel(Jalvador.SharedLibrary.MPSingletons.CommandQueue, context.context, out results, true, func, param))
                {
                    if (results != null && results.Length > 0)
                    {
                        // The first reply line becomes the function's result, and every line is
                        // also written as its own result element.
                        context.result = results[0];
                        foreach (var res in results)
                        {
                            w.WriteElementString("result", res);
                        }

                        // The readable summary is the command, the localized returned label and
                        // the reply lines, written as CDATA.
                        System.Text.StringBuilder sb = new System.Text.StringBuilder( str_command );
                        sb.Append( ' ');
                        sb.Append(Properties.Localizable.StrReturned);
                        sb.Append(' ');
                        int last = results.Length - 1;
                        for (int ii = 0; ii <= last;ii++) 
                        {
                            sb.Append(results[ii]);
                            if (ii > 0 && ii < last) sb.AppendLine();
                        }

                        w.WriteStartElement("text");
                        w.WriteCData(sb.ToString());
                        w.WriteEndElement();
                    }
                    else
                    {
                        // A successful call with no reply still writes an empty result and a
                        // no-response note.
                        w.WriteElementString("result", String.Empty);
                        w.WriteElementString("text", str_command + ' ' + Properties.Localizable.StrNoResponse);
                    }
                }
                else
                    w.WriteElementString("text", context.context.Error.ErrorString);
            }
            finally
            {
                // Closes the entry even when validation or the call throws, keeping the writer's
                // nesting balanced.
                w.WriteEndElement();
            }
        }
    }

    public class func_SysVar : executable
    {
        [XmlAttribute]
        public string parameters
        {
            get { return this._parameters; }
            set { this._parameters = value; this._param_expressions = null; }
        }

        private string _parameters;
        private string[] _param_expressions;

        /// <summary>
        /// Reads one system variable whose name comes from the single parameter expression, and
        /// writes an entry holding its value.
        /// </summary>
        internal override void Execute(execution_context context)
        {
            if (_param_expressions == null && !String.IsNullOrWhiteSpace(_parameters))
                _param_expressions = _parameters.Split(new char[] { ',' });

            // Exactly one parameter is accepted; any comma makes two and fails.
            if (_param_expressions == null || _param_expressions.Length != 1)
                throw new ArgumentException(Properties.Localizable.StrSysVarInvalidParameters);

            // The name must evaluate to a string; an int result becomes null through as and is
            // rejected.
            string v = context.CalcValue(_param_expressions[0]) as string;

            if (String.IsNullOrWhiteSpace(v))
                throw new ArgumentException(Properties.Localizable.StrSysVarExpectingSystemVariableName);

            // Validation throws before the entry element is opened, so bad parameters leave no
            // partial element.
            XmlWriter w = context.writer;
            w.WriteStartElement("entry");
            if (context.id != null) w.WriteAttributeString("id", context.id);
            w.WriteAttributeString("type", "SysVar");
            w.WriteAttributeString("var", v);

            SystemVariable.Info_t info = new SystemVariable.Info_t(v);
            if (SystemVariable.ExecuteGet(Jalvador.SharedLibrary.MPSingletons.CommandQueue, info, (SystemVariable.Modifier_t)null, context.context))
            {
                // On success the value becomes the function's result for execute to hand back.
                context.result = info.value;
                w.WriteElementString("result", info.value);
                w.WriteElementString("text", (string)String.Format("{0} = {1}", info.name, info.value));
            }
            else
            {
                w.WriteElementString("text", String.Format(Properties.Localizable.StrFailedToGet_0_Value_1_, info.name, context.context.Error.ErrorString));
            }

            w.WriteEndElement();
        }

    }

}
