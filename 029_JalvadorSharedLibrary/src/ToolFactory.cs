/*
 * Factory for a tool known by exactly one name, fixed at construction; name checks, name
 * generation and support queries all compare against that one stored name.
 */
using System;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.Functionalities;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Basic factory class that creates tools with the specified names.
    /// </summary>
    public abstract class ToolFactory : ToolFactoryBase
    {
        private readonly string _toolName;

        protected ToolFactory(string toolName
                               , ToolPositionSettings defaultPosition
                               , ConnectionState requiredState
                               , KnownFunctionalities knownFunctionalities = KnownFunctionalities.None)
            : base(defaultPosition, requiredState, knownFunctionalities)
        {
            // Adds the prefix unless the name already has it, so "Terminal" and "tool_Terminal"
            // both store "tool_Terminal".
            _toolName = MakeToolControlName(toolName);
        }

        protected override void CheckToolName(string toolName)
        {
            if (string.IsNullOrEmpty(toolName))
                throw new ArgumentException(Localizable.StrNullOrEmptyToolName, "toolName");

            // The comparison is exact and case-sensitive, so an unprefixed name is rejected here
            // even though the constructor accepted it.
            if (toolName != _toolName)
                throw new ApplicationException(string.Format(Localizable.StrInvalidToolName_0_InContextOf_1_, toolName, GetType().Name));
        }

        /// <summary>
        /// Generates tool name. Each call must return the same name.
        /// </summary>
        public override string CreateToolName()
        {
            return _toolName;
        }

        public override bool IsSupported(string toolName)
        {
            // Unlike CheckToolName, a null or unknown name just yields false.
            return toolName == _toolName;
        }
    }
}
