namespace Jalvador.TGDLib
{
    /// <summary>
    /// <see cref="IFindReplace"/>
    /// </summary>
    [System.Flags]
    public enum ImportActionFlags
    {
        // No flags
        None = 0,
        // TGD does not match expected features, perhaps its a different project type? Can be optional.
        Optional = 1,
        // Noteworth mismatch in expectations, might cause TGD issues.
        Warning = 2,
        // Automatic change can be made to remove this mismatch.
        OptionalWarningChange = 7,
        /// <summary>
        /// Single bits are None, Optional, Warning and Change; the other members are unions, e.g. 6
        /// = Warning|Change and 7 = Optional|Warning|Change. Test bits with HasFlag or a mask, not
        /// equality.
        /// </summary>
        Change = 4,
        WarningChange = 6,
        OptionalChange = 5
    }

    /// <summary>
    /// For TGD targets that expect a limited range of values, the out-of-range values can 
    /// be substituted with something more acceptable.
    /// </summary>
    public interface IFindReplace
    {
        /// <summary>
        /// Replace found values of type with new value, for use in MC it is good to Target specific properties
        /// instead of searching otherwise user defined MC sources/actions might have their content changed.
        /// This may be a computationally heavy operation.
        /// </summary>
        bool Replace(SearchPath path, int pathNode, System.Text.RegularExpressions.Regex search, string replacement, IValidatorContext validator, string originalText, ReplaceHandler handler);
        /// <param name="deep">If true then multi-depth searches into directories; if false, will only search the Dir specified in path with no recursion.</param>
        int Find(System.Text.RegularExpressions.Regex search, SearchPath path, IValidatorContext validator, System.Collections.Generic.List<FindReplaceResult> results, MatchHandler handler, bool deep);

        /// <summary>
        /// Enumerates the replacable <em>targets</em> collecting up the current values of 
        /// the properties. Typically, returns one object per operation, although the 
        /// operation may more than once per control such as with MouseEnter and MouseExit.
        /// </summary>
        /// <param name="path">points at the node to be looked at to decide what data-items 
        /// we can modify. If specifies the target of a container, then that container 
        /// provides the values.</param>
        /// <returns>Enumerates the items to be examined - used by HMIFileFindReplace 
        /// in <em>HMIFileParser.cs</em>.</returns>
        System.Collections.Generic.IEnumerable<FindReplaceTarget> EnumFindReplaceTargets(SearchPath path);

    }

    /// <summary>
    /// Indicates samples in the value that match the search pattern, and a string representation of the 
    /// controlFx, which may be null if the FindReplace method has been applied to the ITGDValueHolder 
    /// itself rather than a container.
    /// </summary>
    public delegate System.Tuple<int, int>[] MatchHandler(string value, object valueType, System.Text.RegularExpressions.Regex search);
    /// <summary>
    /// Gets the current value and its type and returns the text to store; the original value is
    /// passed so the handler can keep parts the pattern did not match.
    /// </summary>
    public delegate string ReplaceHandler(string value, System.Text.RegularExpressions.Regex search, string replacement, string originalValue, object valueType);
}
