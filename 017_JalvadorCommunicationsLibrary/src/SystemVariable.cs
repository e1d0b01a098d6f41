/*
 * Builds and sends the controller's get and set commands for named parameters. Info_t and
 * InfoWithParam_t write the parameter name, with an optional argument list, and hold its value.
 * Modifier_t adds a suffix such as " AXIS(1)", whose number may come from a callback given the
 * context. The ExecuteSet overloads send "name = value", the ExecuteGet overloads send "?name;" or
 * "?name[digits];" and store the reply in the info's value field, and one overload reads several
 * parameters with a single command.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvador.CommunicationsLibrary.Properties;

namespace Jalvador.CommunicationsLibrary
{
    public class SystemVariable : Command
    {
        /// <summary>
        /// Holds a parameter name and its last value. value is what ExecuteSet sends and what
        /// ExecuteGet overwrites with the reply.
        /// </summary>
        public class Info_t
        {
            public string name;
            public string value;

            /// <summary>
            /// Constructor for inheriting classes
            /// </summary>
            public Info_t()
            {
                // The name starts empty rather than null, while value stays null until it is set
                // or read.
                this.name = string.Empty;
            }
            /// <summary>
            /// constructor for setting or getting a parameter without 
            /// modifier (AXIS, PROC, etc.)
            /// </summary>
            /// <param name="name"></param>
            public Info_t(string name)
            {
                this.name = name;
            }
            /// <summary>
            /// Every command builder here writes names only through this method, so an override
            /// changes the name text in all of them.
            /// </summary>
            public virtual void AppendName(StringBuilder sb)
            {
                sb.Append(name);
            }

            /// <summary>
            /// Sets this parameter to its value (ExecuteSet with this info).
            /// </summary>
            public bool ExecuteSet(CommandQueue commandQueue, ICommunicationsContext context)
            {
                return SystemVariable.ExecuteSet(commandQueue, this, context);
            }

            /// <summary>
            /// Reads this parameter into its value (ExecuteGet with this info).
            /// </summary>
            public bool ExecuteGet(CommandQueue commandQueue, Modifier_t modifierInfo, int numFractionDigits, ICommunicationsContext context)
            {
                return SystemVariable.ExecuteGet(commandQueue, this, modifierInfo, numFractionDigits, context);
            }
        }

        /// <summary>
        /// A parameter whose name takes arguments, written as name(a,b).
        /// </summary>
        public class InfoWithParam_t : Info_t
        {
            public IEnumerable<string> parameters;

            private static void AddParameters(List<string> parametersList, object[] source)
            {
                foreach (var x in source)
                {                    
                    parametersList.Add(x.ToString());
                }                
            }

            public InfoWithParam_t(string name, params object[] param) : base(name)
            {
                UpdateParameters(param);
            }

            /// <summary>
            /// Each argument is turned into text with ToString when it is passed in, so later
            /// changes to the objects are not seen, and the whole list is replaced. For example,
            /// name N with arguments 5 and 10 is written N(5,10).
            /// </summary>
            public void UpdateParameters(params object[] param)
            {
                var parameters = new List<string>();
                AddParameters(parameters, param);
                this.parameters = parameters;
            }

            /// <summary>
            /// With no arguments only the name is written, without empty parentheses.
            /// </summary>
            public override void AppendName(StringBuilder sb)
            {
                sb.Append(name);
                if (parameters.Count() > 0)
                {
                    sb.Append('(');
                    bool firstParam = true;
                    foreach (string param in parameters)
                    {
                        if (!firstParam)
                        {
                            sb.Append(',');
                        }
                        else
                        {
                            firstParam = false;
                        }
                        sb.Append(param);
                    }
                    sb.Append(')');
                }
            }
        }

        /// <summary>
        /// Modifiers for parameters, e.g.
        /// AXIS, TABLE, PROC, VR, etc.
        /// </summary>
        public class Modifier_t
        {
            public readonly string name;
            public readonly int param;
            /// <summary>
            /// When a provider is set, it is called with the context each time the modifier is
            /// written, and param is ignored. Otherwise param is used, so the number can differ
            /// between commands built from one modifier.
            /// </summary>
            public readonly Func<ICommunicationsContext, int> paramValueProvider;

            public Modifier_t(string name, int param)
            {
                this.name = name;
                this.param = param;
            }
            public Modifier_t(string name, Func<ICommunicationsContext, int> paramValueProvider)
            {
                this.name = name;
                this.paramValueProvider = paramValueProvider;
            }

            public void AppendModifier(StringBuilder sb, ICommunicationsContext oc)
            {
                sb.Append(' ');
                sb.Append(name);
                sb.Append('(');
                sb.Append(this.paramValueProvider?.Invoke(oc) ?? param);
                sb.Append(')');
            }
        }

        /// <summary>
        /// Sends "name MOD(n) = value", or "name = value" without a modifier. A null value field
        /// yields "name = " with nothing after it.
        /// </summary>
        public static bool ExecuteSet(CommandQueue commandQueue, Info_t paramInfo, Modifier_t modifierInfo, ICommunicationsContext context)
        {
            StringBuilder command = new StringBuilder();
            paramInfo.AppendName(command);
            if (modifierInfo != null)
            {
                modifierInfo.AppendModifier(command, context);
            }
            command.Append(" = ");
            command.Append(paramInfo.value);
            string cmd = command.ToString();

            return Execute(commandQueue, cmd, context);
        }

        public static bool ExecuteSet(CommandQueue commandQueue, Info_t paramInfo, ICommunicationsContext context)
        {
            return ExecuteSet(commandQueue, paramInfo, null, context);
        }

        /// <summary>
        /// The name and the value text are sent exactly as given, with no encoding.
        /// </summary>
        public static bool ExecuteSet(CommandQueue commandQueue, string paramName, string paramValue, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("{0} = {1}", paramName, paramValue), context);
        }

        public static bool ExecuteGet(CommandQueue commandQueue, string paramName, out string paramValue, ICommunicationsContext context)
        {
            return Execute(commandQueue, string.Format("?{0};", paramName), out paramValue, context);
        }

        /// <summary>
        /// Reads several parameters in one command, all with the same modifier and number of
        /// decimal places. Between items it inserts ",", which turns the reply into a
        /// comma-separated list. For example, infos X and Y with 2 digits and no modifier give
        /// ?X[2];",";Y[2];, and a reply "1.00,2.00" sets X to 1.00 and Y to 2.00.
        /// </summary>
        public static bool ExecuteGet(CommandQueue commandQueue, Info_t[] paramInfos, Modifier_t modifierInfo, int numFractionDigits, ICommunicationsContext context)
        {
            StringBuilder command = new StringBuilder();
            command.Append('?');
            string response;
            for (int i = 0; i < paramInfos.Length; i++)
            {
                Info_t paramInfo = paramInfos[i];
                if (i > 0)
                {
                    command.Append("\",\";");
                }
                paramInfo.AppendName(command);
                if (modifierInfo != null)
                {
                    modifierInfo.AppendModifier(command, context);
                }
                command.Append('[');
                command.Append(numFractionDigits);
                command.Append("];");
            }
            string cmd = command.ToString();
            
            if (!Execute(commandQueue, cmd, out response, context))
            {
                return false;
            }

            //Prepare entire response
            string[] responseStrs = response.Split(',');
            // If the number of fields differs from the number of parameters, no value is set. A
            // value that itself contains a comma causes this.
            if (responseStrs.Length != paramInfos.Length)
            {
                return false;
            }
            //Set values
            for (int i = 0; i < responseStrs.Length; i++)
            {
                paramInfos[i].value = responseStrs[i];
            }
            return true;

        }

        /// <summary>
        /// Obtains value of parameter for specified modifier and with a fixed
        /// number of decimal places.
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="modifierInfo"></param>
        /// <param name="numFractionDigits"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool ExecuteGet(CommandQueue commandQueue, Info_t paramInfo, Modifier_t modifierInfo, int numFractionDigits, ICommunicationsContext context)
        {
            StringBuilder command = new StringBuilder();
            command.Append('?');
            paramInfo.AppendName(command);
            if (modifierInfo != null)
            {
                modifierInfo.AppendModifier(command, context);
            }
            command.Append('[');
            command.Append(numFractionDigits);
            command.Append("];");
            string cmd = command.ToString();

            // paramInfo.value is passed as out, so Execute overwrites it whether or not the
            // command succeeds.
            return Execute(commandQueue, cmd, out paramInfo.value, context);
        }

        /// <summary>
        /// Same as the overload above, but without the [digits] part.
        /// </summary>
        public static bool ExecuteGet(CommandQueue commandQueue, Info_t paramInfo, Modifier_t modifierInfo, ICommunicationsContext context)
        {
            StringBuilder command = new StringBuilder();
            command.Append('?');
            paramInfo.AppendName(command);
            if (modifierInfo != null)
            {
                modifierInfo.AppendModifier(command, context);
            }
            command.Append(';');
            string cmd = command.ToString();

            return Execute(commandQueue, cmd, out paramInfo.value, context);
        }
    }
}
