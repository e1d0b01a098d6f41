/*
 * Runs a single controller command, named by an expression, and records its outcome as an XML
 * entry. The parameters attribute is split on commas lazily and cached until the attribute is set
 * again. Execute requires exactly one expression and evaluates it through the context to a
 * non-blank string. It runs the command on the shared command queue via the nested MyCommand
 * wrapper. It then writes an entry element with the response, or a failure text built from the
 * context's error.
 */
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;
using System;
using System.Xml.Serialization;
using System.Xml;

namespace Jalvador.PlugIns.ModuleEtherCAT.XML
{
    public class func_Command : executable
    {
        #region parameters
        private string _parameters = null;
        private string[] _param_expressions = null;

        [XmlAttribute]
        public string parameters
        {
            get
            {
                return this._parameters;
            }
            set
            {
                this._parameters = value;
                // Clearing the cached split makes the next Execute re-parse the new value.
                this._param_expressions = null // force the lazy load
                    ;
            }
        }
        #endregion

        internal sealed override void Execute(execution_context context)
        {
            if ( (this._param_expressions == null) &&
                (string.IsNullOrWhiteSpace(this._parameters) == false)
                )
            {
                // The split is purely textual, so "a,b" gives two expressions, as does an
                // expression containing a comma such as "f(x,y)". Both cases are then rejected
                // below.
                this._param_expressions = this._parameters.Split(new char[] { ',' });
            }

            // ensure that the number of parameters is valid.
            if ((this._param_expressions == null) ||
                (this._param_expressions.Length != 1) 
                )
            {
                throw new ArgumentException(
                    Localizable.StrCommandInvalidParameters
                    );
            }

            // "as String" turns any non-string evaluation result into null, which the next check
            // rejects.
            String command = context.CalcValue(this._param_expressions[0]) as String;
            if (String.IsNullOrWhiteSpace(command) == true)
            {
                throw new ArgumentException(
                    Localizable.StrCommandExpectingSystemVariableName
                    );
            }

            XmlWriter writer = context.writer;
            writer.WriteStartElement("entry");
            if (context.id != null)
            {
                writer.WriteAttributeString("id", context.id);
            }
            writer.WriteAttributeString("type", "Command");
            writer.WriteAttributeString("command", command);
            String response;
            // On success, response holds the command's reply.
            if (MyCommand.ExecuteMe(
                    MPSingletons.CommandQueue, 
                    command, 
                    out response, 
                    context.context)
                )
            {
                // Only success updates context.result, and the same response is written as both
                // result and text.
                context.result = response;
                writer.WriteElementString("result", response);
                writer.WriteElementString("text", response);
            }
            else
            {
                // On failure, no result element is written and context.result is left unchanged.
                writer.WriteElementString("text", String.Format(
                    Jalvador.SharedLibrary.Properties.Localizable.StrFailedToExecute_0_,
                    context.context.Error.ErrorString));
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Exposes Command.Execute through a public static method that this class calls.
        /// </summary>
        class MyCommand : Command
        {
            public static bool ExecuteMe(CommandQueue commandQueue, String command, out String response, ICommunicationsContext context)
            {
                return Jalvador.CommunicationsLibrary.Command.Execute(commandQueue, command, out response, context);
            }
        }
    }
}
