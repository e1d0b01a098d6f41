namespace Jalvador.HMIComponents
{
    /// <summary>
    /// Extension to <see cref="IControlAndMember"/> that adds validation.
    /// </summary>
    public interface IControlAndMemberValidation : IControlAndMember
    {
        /// <summary>
        /// True if the UIControl is valid.
        /// </summary>
        bool HasValidUIControl { get; set; }

        /// <summary>
        /// True if the UIMember is valid.
        /// </summary>
        bool HasValidUIMember { get; set; }
    }
}
