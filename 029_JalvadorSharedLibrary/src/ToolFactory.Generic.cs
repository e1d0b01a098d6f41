using Jalvador.SharedLibrary.Functionalities;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Factory class that creates a tool of a certain control type.
    /// </summary>
    public class ToolFactory<TControl> : ToolFactory where TControl : IToolControl, new()
    {
        /// <summary>
        /// Uses ConnectionState.ConnTool as the required state and the control type name as the
        /// tool name.
        /// </summary>
        public ToolFactory(ToolPositionSettings defaultPosition, KnownFunctionalities knownFunctionalities = KnownFunctionalities.None)
            : this(defaultPosition, ConnectionState.ConnTool, knownFunctionalities)
        {
        }

        public ToolFactory(ToolPositionSettings defaultPosition
                           , ConnectionState requiredState
                           , KnownFunctionalities knownFunctionalities = KnownFunctionalities.None)
            : this(typeof(TControl).Name, defaultPosition, requiredState, knownFunctionalities)
        {
        }

        /// <summary>
        /// The name is prefixed by the base constructor, so "Foo" and "tool_Foo" give the same
        /// tool.
        /// </summary>
        public ToolFactory(string toolName
                           , ToolPositionSettings defaultPosition
                           , ConnectionState requiredState
                           , KnownFunctionalities knownFunctionalities = KnownFunctionalities.None)
            : base(toolName, defaultPosition, requiredState, knownFunctionalities)
        {
        }

        /// <summary>
        /// Creates instance of the tool content control.
        /// </summary>
        public override IToolControl CreateInstance(string toolName)
        {
            // Validates ownership first, so a foreign name throws instead of creating a control.
            CheckToolName(toolName);
            // Creates new instance of the control used by the tool.
            return new TControl();
        }
    }
}
