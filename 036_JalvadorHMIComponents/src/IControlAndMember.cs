namespace Jalvador.HMIComponents
{
    /// <summary>
    /// Where the .. is an owner-resource-name pair, name them UIControl and UIMember.
    /// </summary>
    public interface IControlAndMember
    {
        /// <summary>
        /// Owner (name of page or control).
        /// </summary>
        string UIControl { get; set; }

        /// <summary>
        /// Member name.
        /// </summary>
        string UIMember { get; set; }
    }
}
